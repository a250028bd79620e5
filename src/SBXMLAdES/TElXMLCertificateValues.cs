/*
 * Maps a XAdES CertificateValues element to an object that holds an optional Id, a list of
 * encapsulated X.509 certificate entries and a list of any-type other-certificate entries.
 * LoadFromXML first clears the object and checks the element, then builds one child object per
 * recognised child element and adds it to the matching list. SaveToXML writes the same data into a
 * new element. The constructor creates both lists once, and later calls only empty them, so the
 * list properties keep returning the same instances. MetaClass is a singleton factory, which
 * GetMetaClass returns so callers can create more instances of this type.
 */
using System;

using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using SBUtils;
using SBConstants;

namespace SBXMLAdES
{
	/*
	<xsd:element name="CertificateValues" xmlns:etsi="http://uri.etsi.org/01903/v1.3.2#" type="etsi:CertificateValuesType">
	<xsd:complexType name="CertificateValuesType">
	<xsd:sequence>
	<xsd:element name="EncapsulatedX509Certificate" type="etsi:EncapsulatedPKIDataType" minOccurs="0" maxOccurs="unbounded"/><xsd:element name="OtherCertificate" type="etsi:AnyType" minOccurs="0" maxOccurs="unbounded"/>	</xsd:sequence>
	<xsd:attribute name="Id" type="xsd:ID" use="optional"/>	</xsd:complexType>
	  */
	
	/// <summary>
	/// Contains values of certificates.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class TElXMLCertificateValues : TElXMLAdESElement
	{
		/// <summary>
		/// Metaclass for <code>TElXMLCertificateValues</code> class.
		/// </summary>
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
		protected internal MetaClass() {}
		
		/// <summary>
		/// This is the one shared metaclass object; both Instance and GetMetaClass return it.
		/// </summary>
		internal static readonly MetaClass instance = new MetaClass();
		
		public static MetaClass Instance
		{
			get {return instance;}
		}
		
		public override Type ActualType
		{
			get {return typeof(TElXMLCertificateValues);}
		}
		
		public override Object @new(short AVersion, string AName, bool SupportedV141)
		{
			return new TElXMLCertificateValues(AVersion, AName, SupportedV141);
		}

		public Object @new(short AVersion, string AName)
		{
			return new TElXMLCertificateValues(AVersion, AName);
		}

		public Object @new(short AVersion)
		{
			return new TElXMLCertificateValues(AVersion);
		}
		}

		/// <summary>
		/// Holds the optional Id attribute. Null and empty are treated alike: IsEmpty counts both
		/// as no Id, and SaveToXML writes no attribute for either.
		/// </summary>
		protected string FID;
		protected TElXMLEncapsulatedX509Certificates FEncapsulatedX509Certificates;
		protected TElXMLAnyTypeList FOtherCertificates;
		
		public TElXMLCertificateValues(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			// The lists are never replaced after this, so Clear, IsEmpty and the save loops use
			// them without null checks.
			FEncapsulatedX509Certificates = new TElXMLEncapsulatedX509Certificates();
			FOtherCertificates = new TElXMLAnyTypeList();
		}

		public override void Clear()
		{
			base.Clear();
			// Clear resets the Id to the empty string rather than null, which IsEmpty and
			// SaveToXML treat the same way.
			FID = "";
			FEncapsulatedX509Certificates.Clear();
			FOtherCertificates.Clear();
		}

		public override bool IsEmpty()
		{
			return (FID == null || FID.Length == 0) &&
				   FEncapsulatedX509Certificates.Count == 0 &&
				   FOtherCertificates.Count == 0;
		}

		public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
		{
			// Clearing happens before the argument checks. A load that throws therefore leaves the
			// object either empty or holding only the children added before the failure.
			Clear();

			if (Element == null)
				throw new SBXMLDefs.EElXMLAdESError("No XML element available.");

			// The local name is compared case-insensitively against FName, but the namespace URI
			// must match exactly.
			if ((Element is SBXMLCore.TElXMLDOMElement && 
				 SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) ||
				Element.NamespaceURI != FNamespaceURI)
					throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");

			FXMLElement = Element;
			FID = Element["Id"];

			SBXMLCore.TElXMLDOMNode Node = ((SBXMLCore.TElXMLDOMNode)Element).FirstChild;

			// Text, comment and other non-element nodes are skipped. Any element child other than
			// the two recognised names stops the load with an error. The two kinds may appear in
			// any order, even interleaved.
			while (Node != null)
			{
				if (Node.NodeType == (int)XmlNodeType.Element)
				{
					if (SBUtils.__Global.LowerCase(Node.LocalName) == "encapsulatedx509certificate")
					{
						TElXMLEncapsulatedPKIData Value = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedX509Certificate");
						try
						{
							Value.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
							FEncapsulatedX509Certificates.Add(Value);
						}
						catch
						{
							// If a child fails to load, it is released through FreeAndNil and the
							// exception is rethrown. Children added before it stay in their lists.
							Object Obj = Value;
							SBUtils.__Global.FreeAndNil(ref Obj);
							Value = (Obj as TElXMLEncapsulatedPKIData);
							throw;
						}
					}
					else if (SBUtils.__Global.LowerCase(Node.LocalName) == "othercertificate")
					{
						TElXMLAnyType Value = new TElXMLAnyType(FVersion, "OtherCertificate");
						try
						{
							Value.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
							FOtherCertificates.Add(Value);
						}
						catch
						{
							Object Obj = Value;
							SBUtils.__Global.FreeAndNil(ref Obj);
							Value = (Obj as TElXMLAnyType);
							throw;
						}
					}
					else
						throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");
				}

				Node = Node.NextSibling;
			}
		}

		public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new SBXMLDefs.EElXMLAdESError("No XML document available.");

			SBXMLCore.TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;

			if (FID != null && FID.Length > 0)
				Result["Id"] = FID;

			// All encapsulated certificates are written before all other certificates. A document
			// that interleaved them on load is saved grouped, with each group in list order.
			int I = 0;
			for (I = 0; I < FEncapsulatedX509Certificates.Count; I++)
			{
				((TElXMLEncapsulatedPKIDataList)FEncapsulatedX509Certificates)[I].FName = "EncapsulatedX509Certificate";
				// Each entry's FName is forced to EncapsulatedX509Certificate first, whatever name
				// it was created with. The cast to TElXMLEncapsulatedPKIDataList picks that
				// class's indexer to reach the stored entry. With a formatter, the formatter
				// appends the child; without one, the child serialises itself and is appended
				// directly.
				if (Formatter != null)
					Formatter.AppendElement(Result, ((TElXMLEncapsulatedPKIDataList)FEncapsulatedX509Certificates)[I], Document);
				else
				{
					SBXMLCore.TElXMLDOMElement Temp = ((TElXMLEncapsulatedPKIData)((TElXMLEncapsulatedPKIDataList)FEncapsulatedX509Certificates)[I]).SaveToXML(Document);
					Result.AppendChild(Temp);
				}
			}

			for (I = 0; I < FOtherCertificates.Count; I++)
			{
				// Other certificates are renamed to OtherCertificate in the same way before they
				// are written.
				FOtherCertificates[I].FName = "OtherCertificate";
				if (Formatter != null)
					Formatter.AppendElement(Result, FOtherCertificates[I], Document);
				else
				{
					SBXMLCore.TElXMLDOMElement Temp = ((TElXMLAnyType)FOtherCertificates[I]).SaveToXML(Document);
					Result.AppendChild(Temp);
				}
			}

			return Result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLCertificateValues.MetaClass.Instance;
		}

		/// <summary>
		/// A certificate values ID.
		/// </summary>
		public string ID
		{
			get	{ return FID; }
			set	{ FID = value; }
		}

		/// <summary>
		/// A list of encapsulated X509 certificates.
		/// </summary>
		public TElXMLEncapsulatedX509Certificates EncapsulatedX509Certificates
		{
			get	{ return FEncapsulatedX509Certificates; }
		}			

		/// <summary>
		/// A list of other certificates.
		/// </summary>
		public TElXMLAnyTypeList OtherCertificates
		{
			get	{ return FOtherCertificates; }
		}			
	}
}
