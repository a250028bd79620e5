/*
 * Maps a XAdES RevocationValues element to an optional Id and three lists: CRL entries, OCSP
 * entries and any-type other values. LoadFromXML finds the CRLValues, OCSPValues and OtherValues
 * group children. It turns each recognised element inside a group into an entry object and adds it
 * to the matching list, passing over anything else without error. SaveToXML rebuilds this
 * structure, writing a group element only for a non-empty list and first giving every entry a
 * fixed element name. The CRL and OCSP lists also cache parsed revocation objects, which their own
 * Clear disposes.
 */
using System;

using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using SBUtils;
using SBXMLDefs;
using SBConstants;

namespace SBXMLAdES
{
	/*
		<xsd:element name="RevocationValues" xmlns:etsi="http://uri.etsi.org/01903/v1.3.2#" type="etsi:RevocationValuesType"/>
		<xsd:complexType name="RevocationValuesType">
		<xsd:sequence>
		<xsd:element name="CRLValues" type="etsi:CRLValuesType" minOccurs="0"/><xsd:element name="OCSPValues" type="etsi:OCSPValuesType" minOccurs="0"/><xsd:element name="OtherValues" type="etsi:OtherRevRefsType" minOccurs="0"/>	</xsd:sequence>
		<xsd:attribute name="Id" type="xsd:ID" use="optional"/>	</xsd:complexType>
	  */
	
	/// <summary>
	/// A list of revocation values of a XAdES signature.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class TElXMLRevocationValues : TElXMLAdESElement
	{
		/// <summary>
		/// Metaclass for <code>TElXMLRevocationValues</code> class.
		/// </summary>
		public new class MetaClass : TElXMLAdESElement.MetaClass
		{
		protected internal MetaClass() {}
		
		internal static readonly MetaClass instance = new MetaClass();
		
		public static new MetaClass Instance
		{
			get {return instance;}
		}
		
		public override Type ActualType
		{
			get {return typeof(TElXMLRevocationValues);}
		}
		
		public override Object @new(short AVersion, string AName, bool SupportedV141)
		{
			return new TElXMLRevocationValues(AVersion, AName, SupportedV141);
		}

		public Object @new(short AVersion, string AName)
		{
			return new TElXMLRevocationValues(AVersion, AName);
		}

		public Object @new(short AVersion)
		{
			return new TElXMLRevocationValues(AVersion);
		}
		}

		/// <summary>
		/// Holds the optional Id attribute. It is written only when non-empty, and IsEmpty treats
		/// null and empty alike.
		/// </summary>
		protected string FID;
		/// <summary>
		/// Holds entries read from both CRLValue and EncapsulatedCRLValue elements of the CRLValues
		/// group.
		/// </summary>
		protected TElXMLCRLValues FCRLValues;
		protected TElXMLOCSPValues FOCSPValues;
		protected TElXMLAnyTypeList FOtherValues;

		public TElXMLRevocationValues(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			// The three lists are created once here. Clear only empties them, so the properties
			// keep returning the same instances.
			FCRLValues = new TElXMLCRLValues();
			FOCSPValues = new TElXMLOCSPValues();
			FOtherValues = new TElXMLAnyTypeList();
		}

		public override void Clear()
		{
			base.Clear();
			// Clearing the CRL and OCSP lists also disposes any CRL or OCSP response objects they
			// have parsed and cached.
			FCRLValues.Clear();
			FOCSPValues.Clear();
			FOtherValues.Clear();
		}

		public override bool IsEmpty()
		{
			return (FID == null || FID.Length == 0) &&
				   FCRLValues.Count == 0 &&
				   FOCSPValues.Count == 0 &&
				   FOtherValues.Count == 0;
		}

		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			// Clearing comes before validation, so a load that throws leaves only what was added
			// before the failure.
			Clear();

			if (Element == null)
				throw new SBXMLDefs.EElXMLAdESError("No XML element available.");

			// The local name must equal FName ignoring case, and the namespace URI must match
			// exactly.
			if ((Element is SBXMLCore.TElXMLDOMElement && 
				 SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
				Element.NamespaceURI != FNamespaceURI)
					throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;
			FID = Element["Id"];

			SBXMLCore.TElXMLDOMNode Node;
			// Each group is looked up by name with FindChildElementXAdES. A missing group simply
			// leaves its list empty.
			SBXMLCore.TElXMLDOMElement CRLValues = SBXMLSec.__Global.FindChildElementXAdES(Element, "CRLValues", FNamespaceURI);
			if (CRLValues != null)
			{
				Node = CRLValues.FirstChild;
				while (Node != null)
				{
					// Inside a group, only element nodes with a recognised name, compared
					// case-insensitively, become entries. Text nodes and unrecognised elements are
					// skipped rather than rejected.
					if (Node.NodeType == (int)XmlNodeType.Element && SBUtils.__Global.LowerCase(Node.LocalName) == "crlvalue")
					{
						// A CRLValue child becomes a plain entry named CRLValue, while an
						// EncapsulatedCRLValue child becomes a TElXMLEncapsulatedCRLValue. Both
						// kinds go into the same list in document order.
						TElXMLEncapsulatedPKIData Value = new TElXMLEncapsulatedPKIData(FVersion, "CRLValue");
						try
						{
							Value.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
							FCRLValues.Add(Value);
						}
						catch
						{
							// If a child fails to load, it is freed and the exception rethrown.
							// Entries already added remain in their lists.
							Object Obj = Value;
							SBUtils.__Global.FreeAndNil(ref Obj);
							Value = (Obj as TElXMLEncapsulatedPKIData);
							throw;
						}
					}
					else if (Node.NodeType == (int)XmlNodeType.Element && SBUtils.__Global.LowerCase(Node.LocalName) == "encapsulatedcrlvalue")
					{
                        TElXMLEncapsulatedPKIData Value = new TElXMLEncapsulatedCRLValue(FVersion);
						try
						{
							Value.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
							FCRLValues.Add(Value);
						}
						catch
						{
							Object Obj = Value;
							SBUtils.__Global.FreeAndNil(ref Obj);
							Value = (Obj as TElXMLEncapsulatedPKIData);
							throw;
						}
					}
					Node = Node.NextSibling;
				}
			}

			SBXMLCore.TElXMLDOMElement OCSP = SBXMLSec.__Global.FindChildElementXAdES(Element, "OCSPValues", FNamespaceURI);
			if (OCSP != null)
			{
				Node = OCSP.FirstChild;
				while (Node != null)
				{
					if (Node.NodeType == (int)XmlNodeType.Element && SBUtils.__Global.LowerCase(Node.LocalName) == "ocspvalue")
					{
						// OCSP children follow the same pattern: OCSPValue gives a plain entry,
						// and EncapsulatedOCSPValue gives a TElXMLEncapsulatedOCSPValue. Both go
						// into FOCSPValues.
						TElXMLEncapsulatedPKIData Value = new TElXMLEncapsulatedPKIData(FVersion, "OCSPValue");
						try
						{
							Value.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
							FOCSPValues.Add(Value);
						}
						catch
						{
							Object Obj = Value;
							SBUtils.__Global.FreeAndNil(ref Obj);
							Value = (Obj as TElXMLEncapsulatedPKIData);
							throw;
						}
					}
					else if (Node.NodeType == (int)XmlNodeType.Element && SBUtils.__Global.LowerCase(Node.LocalName) == "encapsulatedocspvalue")
					{
                        TElXMLEncapsulatedPKIData Value = new TElXMLEncapsulatedOCSPValue(FVersion);
						try
						{
							Value.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
							FOCSPValues.Add(Value);
						}
						catch
						{
							Object Obj = Value;
							SBUtils.__Global.FreeAndNil(ref Obj);
							Value = (Obj as TElXMLEncapsulatedPKIData);
							throw;
						}
					}
					Node = Node.NextSibling;
				}
			}

			SBXMLCore.TElXMLDOMElement OtherValues = SBXMLSec.__Global.FindChildElementXAdES(Element, "OtherValues", FNamespaceURI);
			if (OtherValues != null)
			{
				Node = OtherValues.FirstChild;
				while (Node != null)
				{
					if (Node.NodeType == (int)XmlNodeType.Element && SBUtils.__Global.LowerCase(Node.LocalName) == "othervalue")
					{
						// Each OtherValue child becomes an any-type entry named OtherValue.
						TElXMLAnyType Value = new TElXMLAnyType(FVersion, "OtherValue");
						try
						{
							Value.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
							FOtherValues.Add(Value);
						}
						catch
						{
							Object Obj = Value;
							SBUtils.__Global.FreeAndNil(ref Obj);
							Value = (Obj as TElXMLAnyType);
							throw;
						}
					}
					Node = Node.NextSibling;
				}
			}
		}
		
		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new SBXMLDefs.EElXMLAdESError("No XML document available.");

			SBXMLCore.TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;

			// An empty or null ID produces no Id attribute.
			if (FID != null && FID.Length > 0)
				Result["Id"] = FID;

			SBXMLCore.TElXMLDOMElement Elem;
			// A group element is created only when its list has entries, so an object without OCSP
			// data writes no OCSPValues element. Groups are written in the fixed order CRL, OCSP,
			// other.
			if (FCRLValues.Count > 0)
			{
				Elem = Document.CreateElementNS(FNamespaceURI, "CRLValues");
				// With a formatter, Push(Result) before the children and Pop after them bracket
				// the group's children. The group is then appended to Result through the
				// formatter. Without a formatter, the group is appended directly once it is
				// filled.
				if (Formatter != null)
					Formatter.Push(Result);
				int I = FCRLValues.Count - 1;
				int J = 0;
				if (J <= I)
				{
					I++;
					do
					{
						((TElXMLEncapsulatedPKIDataList)FCRLValues)[J].FName = "EncapsulatedCRLValue";
						// Every entry is renamed EncapsulatedCRLValue before writing, so an entry
						// loaded from a CRLValue element is saved under the new name. The cast to
						// TElXMLEncapsulatedPKIDataList picks the base indexer, which returns the
						// stored entry rather than the parsed CRL that TElXMLCRLValues' own
						// indexer returns.
						if (Formatter != null)
							Formatter.AppendElement(Elem, ((TElXMLEncapsulatedPKIDataList)FCRLValues)[J], Document);
						else
						{
							SBXMLCore.TElXMLDOMElement Temp = ((TElXMLEncapsulatedPKIData)((TElXMLEncapsulatedPKIDataList)FCRLValues)[J]).SaveToXML(Document);
							Elem.AppendChild(Temp);
						}
						J ++;
					}
					while (J != I);
				}
				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(Result, Elem);
				}
				else
				{
					Result.AppendChild(Elem);
				}
			}

			if (FOCSPValues.Count > 0)
			{
				Elem = Document.CreateElementNS(FNamespaceURI, "OCSPValues");
				if (Formatter != null)
					Formatter.Push(Result);
				int I = FOCSPValues.Count - 1;
				int J = 0;
				if (J <= I)
				{
					I++;
					do
					{
						((TElXMLEncapsulatedPKIDataList)FOCSPValues)[J].FName = "EncapsulatedOCSPValue";
						// As with CRLs, every OCSP entry is written as EncapsulatedOCSPValue,
						// including entries loaded from OCSPValue elements. The base-class cast
						// reaches the entry instead of the parsed response.
						if (Formatter != null)
							Formatter.AppendElement(Elem, ((TElXMLEncapsulatedPKIDataList)FOCSPValues)[J], Document);
						else
						{
							SBXMLCore.TElXMLDOMElement Temp = ((TElXMLEncapsulatedPKIData)((TElXMLEncapsulatedPKIDataList)FOCSPValues)[J]).SaveToXML(Document);
							Elem.AppendChild(Temp);
						}
						J ++;
					}
					while (J != I);
				}
				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(Result, Elem);
				}
				else
				{
					Result.AppendChild(Elem);
				}
			}

			if (FOtherValues.Count > 0)
			{
				Elem = Document.CreateElementNS(FNamespaceURI, "OtherValues"); 
				if (Formatter != null)
					Formatter.Push(Result);
				int I = FOtherValues.Count - 1;
				int J = 0;
				if (J <= I)
				{
					I++;
					do
					{
						// Other values are renamed OtherValue before being written into the
						// OtherValues group.
						FOtherValues[J].FName = "OtherValue";
						if (Formatter != null)
							Formatter.AppendElement(Elem, FOtherValues[J], Document);
						else
						{
							SBXMLCore.TElXMLDOMElement Temp = ((TElXMLAnyType)FOtherValues[J]).SaveToXML(Document);
							Elem.AppendChild(Temp);
						}
						J ++;
					}
					while (J != I);
				}
				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(Result, Elem);
				}
				else
				{
					Result.AppendChild(Elem);
				}
			}

			return Result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLRevocationValues.MetaClass.Instance;
		}

		/// <summary>
		/// An ID of revocation values.
		/// </summary>
		public string ID
		{
			get	{ return FID; }
			set	{ FID = value; }
		}

		/// <summary>
		/// CRL values list.
		/// </summary>
		public TElXMLCRLValues CRLValues
		{
			// Returns the live list, so entries added through it are included by the next
			// SaveToXML.
			get	{ return FCRLValues; }
		}

		/// <summary>
		///OCSP values list.
		/// </summary>
		public TElXMLOCSPValues OCSPValues
		{
			get	{ return FOCSPValues; }
		}

		/// <summary>
		/// Other values list.
		/// </summary>
		public TElXMLAnyTypeList OtherValues
		{
			get	{ return FOtherValues; }
		}
	}
}
