/*
 * Defines the EncapsulatedOCSPValue entry type and TElXMLOCSPValues, a list of encapsulated OCSP
 * response entries that can also return each entry parsed as an OCSP response object. The
 * OCSPResponses indexer calls GetOCSPResponse, which parses an entry the first time it is read and
 * keeps the result in a cache kept parallel to the list by position. AddOCSPResponse serialises a
 * response object into a new list entry. Clear disposes every cached response and then empties
 * both the cache and the base list.
 */
using System;
using System.Linq;
using System.Text;

using System.Security.Cryptography.X509Certificates;

using SBUtils;
using SBXMLDefs;

namespace SBXMLAdES
{
	/*
		<xsd:element name="EncapsulatedOCSPValue" type="etsi:EncapsulatedPKIDataType"/>
	  */
	
	/// <summary>
	/// Contains an EncapsulatedOCSPValue element value.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class TElXMLEncapsulatedOCSPValue : TElXMLEncapsulatedPKIData
	{
		/// <summary>
		/// Metaclass for <code>TElXMLEncapsulatedOCSPValue</code> class.
		/// </summary>
		public new class MetaClass : TElXMLEncapsulatedPKIData.MetaClass
		{
		protected internal MetaClass() {}
		
		internal static readonly MetaClass instance = new MetaClass();
		
		public static new MetaClass Instance
		{
			get {return instance;}
		}
		
		public override Type ActualType
		{
			get {return typeof(TElXMLEncapsulatedOCSPValue);}
		}
		
		public override Object @new(short AVersion, string AName, bool SupportedV141)
		{
			return new TElXMLEncapsulatedOCSPValue(AVersion, AName, SupportedV141);
		}

		public Object @new(short AVersion, string AName)
		{
			return new TElXMLEncapsulatedOCSPValue(AVersion, AName);
		}

		public Object @new(short AVersion)
		{
			return new TElXMLEncapsulatedOCSPValue(AVersion);
		}
		}

		/// <summary>
		/// Carries no extra state. Only the metaclass it reports differs from its base.
		/// </summary>
		public TElXMLEncapsulatedOCSPValue(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLEncapsulatedOCSPValue.MetaClass.Instance;
		}
	}

	/*
		<xsd:element name="OCSPValues" type="etsi:OCSPValuesType"/>
		
		<xsd:complexType name="OCSPValuesType">
			<xsd:choice minOccurs="1" maxOccurs="unbounded">
				<xsd:element name="EncapsulatedOCSPValue" type="etsi:EncapsulatedPKIDataType"/>
				<xsd:element name="OCSPValue" type="etsi:EncapsulatedPKIDataType"/>
			</xsd:choice>
			<xsd:attribute name="Id" type="xsd:ID" use="optional"/>
		</xsd:complexType>
	  */
	
	/// <summary>
	/// Contains OCSP values of a XAdES signature.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLOCSPValues : TElXMLEncapsulatedPKIDataList
	{
		/// <summary>
		/// Parsed OCSP responses, stored at the same positions as their entries in the base list. A
		/// null slot means that entry hasn't been parsed yet.
		/// </summary>
		protected System.Collections.ArrayList FOCSPResponses;

		protected SBOCSPClient.TElOCSPResponse GetOCSPResponse(int Index)
		{
			// Index is checked against the base list's Count, so a short cache never causes a
			// valid index to be rejected.
			if ((Index < 0) || (Index >= Count))
				throw new SBXMLDefs.EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));

			// Null slots are appended until the cache reaches Index. For example, with two cached
			// slots, Count 5 and Index 4, three nulls are added, giving five slots.
			if (Index >= FOCSPResponses.Count)
			{
				while (true)
				{
					if (Index < FOCSPResponses.Count)
						break;
					FOCSPResponses.Add(null);
				}
			}

			SBOCSPClient.TElOCSPResponse Result = (FOCSPResponses[Index] as SBOCSPClient.TElOCSPResponse);
			// On first access, the entry's Data is loaded into a new response object. When Data is
			// null, the length passed is 0. The object is cached so repeated reads share one
			// instance.
			if (Result == null)
			{
				TElXMLEncapsulatedPKIData OCSP = ((TElXMLOCSPValues)this).GetPKIData(Index);
				SBOCSPClient.TElOCSPResponse Temp = new SBOCSPClient.TElOCSPResponse();
				try
				{
					Temp.Load(OCSP.Data, 0, (OCSP.Data == null) ? 0 : OCSP.Data.Length);
					FOCSPResponses[Index] = Temp;
					Result = Temp;
				}
				catch
				{
					// A failed load frees the new object and rethrows the exception. The slot is
					// left null, so the next read parses again.
					Object Obj = Temp;
					SBUtils.__Global.FreeAndNil(ref Obj);
					Temp = (Obj as SBOCSPClient.TElOCSPResponse);
					throw;
				}
			}

			return Result;
		}

		public TElXMLOCSPValues() : base()
		{
			FOCSPResponses = new System.Collections.ArrayList();
		}

		public int AddOCSPResponse(SBOCSPClient.TElOCSPResponse AOCSPResponse, short AXAdESVersion)
		{
			int I = 0;
			byte[] FTempData = null;
			
			// Save runs twice at offset 0, with a SetLength after each call. The first call, on
			// the still-null buffer, leaves the size in I; the buffer is sized to it, then
			// refilled by the second call and trimmed to the length that call reports.
			AOCSPResponse.Save(ref FTempData, 0, ref I);
			SBUtils.__Global.SetLength(ref FTempData, I);
			AOCSPResponse.Save(ref FTempData, 0, ref I);
			SBUtils.__Global.SetLength(ref FTempData, I);
            TElXMLEncapsulatedOCSPValue Value = new TElXMLEncapsulatedOCSPValue(AXAdESVersion);
			Value.Data = FTempData;
			// Encoding is set to 1 for every XAdES version other than 1. Version 1 keeps the value
			// set by the constructor.
			if (AXAdESVersion != 1)
				Value.Encoding = 1;
			return ((TElXMLOCSPValues)this).Add(Value);
		}
		
		public override void Clear()
		{
			base.Clear();
			// Every cached response is disposed and its slot cleared before the cache is emptied.
			// With an empty cache, the loop body never runs.
			if(FOCSPResponses != null)
			{
				int I = FOCSPResponses.Count - 1;
				int J = 0;
				if (J <= I)
				{
					I++;
					do
					{
						if(FOCSPResponses[J] != null)
						{
							((SBOCSPClient.TElOCSPResponse)FOCSPResponses[J] as IDisposable).Dispose();
							FOCSPResponses[J] = null;
						}
						J ++;
					}
					while (J != I);
				}
				FOCSPResponses.Clear();
			}
		}

		/// <summary>
		/// Provides array access to OCSP responses.
		/// </summary>
		/// <param name="Index">An index of the OCSP response.</param>
		/// <returns>OCSP response at the specified index.</returns>
		[System.Runtime.CompilerServices.IndexerName("OCSPResponses")]
		public SBOCSPClient.TElOCSPResponse this[int Index]
		{
			// The indexer is read-only and is named OCSPResponses for other .NET languages.
			// Reading an index that hasn't been parsed yet triggers the parse in GetOCSPResponse.
			get { return ((TElXMLOCSPValues)this).GetOCSPResponse(Index); }
		}
	}
}
