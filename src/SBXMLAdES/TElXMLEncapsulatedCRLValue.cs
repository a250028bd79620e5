/*
 * Defines the EncapsulatedCRLValue entry type and TElXMLCRLValues, a list of encapsulated CRL
 * entries that can also hand back each entry parsed as a CRL object. Parsing is lazy: the CRLs
 * indexer calls GetCRL, which parses an entry on first access and caches the result in an array
 * kept parallel to the list by position. AddCRL works in the other direction, serialising a CRL
 * object into a new entry. Clear disposes the cached CRLs as well as emptying the base list.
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
		<xsd:element name="EncapsulatedCRLValue" type="etsi:EncapsulatedPKIDataType"/>
	  */
	
	/// <summary>
	/// Contains an EncapsulatedCRLValue element value.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class TElXMLEncapsulatedCRLValue : TElXMLEncapsulatedPKIData
	{
		/// <summary>
		/// Metaclass for <code>TElXMLEncapsulatedCRLValue</code> class.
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
			get {return typeof(TElXMLEncapsulatedCRLValue);}
		}
		
		public override Object @new(short AVersion, string AName, bool SupportedV141)
		{
			return new TElXMLEncapsulatedCRLValue(AVersion, AName, SupportedV141);
		}

		public Object @new(short AVersion, string AName)
		{
			return new TElXMLEncapsulatedCRLValue(AVersion, AName);
		}

		public Object @new(short AVersion)
		{
			return new TElXMLEncapsulatedCRLValue(AVersion);
		}
		}

		/// <summary>
		/// Adds no state. It differs from its base only in the metaclass it reports.
		/// </summary>
		public TElXMLEncapsulatedCRLValue(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLEncapsulatedCRLValue.MetaClass.Instance;
		}
	}
	
	/*
		<xsd:element name="CRLValues" type="etsi:CRLValuesType"/>
		
		<xsd:complexType name="CRLValuesType">
			<xsd:choice minOccurs="1" maxOccurs="unbounded">
				<xsd:element name="EncapsulatedCRLValue" type="etsi:EncapsulatedPKIDataType"/>
				<xsd:element name="CRLValue" type="etsi:EncapsulatedPKIDataType"/>
			</xsd:choice>
			<xsd:attribute name="Id" type="xsd:ID" use="optional"/>
		</xsd:complexType>
	  */
	
	/// <summary>
	/// Contains CRL values of a XAdES signature.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLCRLValues : TElXMLEncapsulatedPKIDataList
	{
		/// <summary>
		/// Caches parsed CRLs by list position. A slot stays null until GetCRL parses the matching
		/// entry.
		/// </summary>
		protected System.Collections.ArrayList FCRLs;

		protected SBCRL.TElCertificateRevocationList GetCRL(int Index)
		{
			// The bound is the base list's Count, not the cache size, so any valid entry index is
			// accepted even when the cache is shorter.
			if ((Index < 0) || (Index >= Count))
				throw new SBXMLDefs.EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));

			// The cache is padded with nulls until Index is in range. For example, with Count 3,
			// an empty cache and Index 2, three nulls are added so that slot 2 exists.
			if (Index >= FCRLs.Count)
			{
				while (true)
				{
					if (Index < FCRLs.Count)
						break;
					FCRLs.Add(null);
				}
			}

			SBCRL.TElCertificateRevocationList Result = (FCRLs[Index] as SBCRL.TElCertificateRevocationList);
			// A null slot means the entry hasn't been parsed yet. Its Data is loaded into a new
			// CRL object, which is stored in the slot so later reads return the same instance.
			if (Result == null)
			{
				TElXMLEncapsulatedPKIData OCSP = ((TElXMLCRLValues)this).GetPKIData(Index);
				SBCRL.TElCertificateRevocationList Temp = new SBCRL.TElCertificateRevocationList(null);
				try
				{
					Temp.LoadFromBuffer(OCSP.Data);
					FCRLs[Index] = Temp;
					Result = Temp;
				}
				catch
				{
					// If parsing fails, the new object is freed and the exception rethrown. The
					// slot stays null, so a later read tries again.
					Object Obj = Temp;
					SBUtils.__Global.FreeAndNil(ref Obj);
					Temp = (Obj as SBCRL.TElCertificateRevocationList);
					throw;
				}
			}

			return Result;
		}

		public TElXMLCRLValues() : base()
		{
			FCRLs = new System.Collections.ArrayList();
		}

		public int AddCRL(SBCRL.TElCertificateRevocationList ACRL, short AXAdESVersion)
		{
			int I = 0;
			byte[] FTempData = null;
			
			ACRL.SaveToBuffer(ref FTempData, ref I);
			SBUtils.__Global.SetLength(ref FTempData, I);
			ACRL.SaveToBuffer(ref FTempData, ref I);
			SBUtils.__Global.SetLength(ref FTempData, I);
            TElXMLEncapsulatedCRLValue Value = new TElXMLEncapsulatedCRLValue(AXAdESVersion);
			Value.Data = FTempData;
			// For every XAdES version except 1, the entry's Encoding is set to 1. Version 1 keeps
			// whatever the constructor set.
			if (AXAdESVersion != 1)
				Value.Encoding = 1;
			return ((TElXMLCRLValues)this).Add(Value);
		}
		
		public override void Clear()
		{
			base.Clear();
			// Each cached CRL is disposed and its slot nulled before the cache is emptied. The
			// do-while visits indexes 0 to Count - 1 and is skipped entirely when the cache is
			// empty.
			if(FCRLs != null)
			{
				int I = FCRLs.Count - 1;
				int J = 0;
				if (J <= I)
				{
					I++;
					do
					{
						if(FCRLs[J] != null)
						{
							((SBCRL.TElCertificateRevocationList)FCRLs[J] as IDisposable).Dispose();
							FCRLs[J] = null;
						}
						J ++;
					}
					while (J != I);
				}
				FCRLs.Clear();
			}
		}

		/// <summary>
		/// Provides array access to CRLs.
		/// </summary>
		/// <param name="Index">An index of the CRL.</param>
		/// <returns>CRL at the specified index.</returns>
		[System.Runtime.CompilerServices.IndexerName("CRLs")]
		public SBCRL.TElCertificateRevocationList this[int Index]
		{
			// The indexer is read-only and appears to other .NET languages under the name CRLs.
			// Each read goes through GetCRL, so the first read of an index parses that entry.
			get { return ((TElXMLCRLValues)this).GetCRL(Index); }
		}
	}
}
