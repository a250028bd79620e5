/*
 * Models two XAdES building blocks and converts each to and from XML. TElXMLCertID identifies a
 * certificate by a digest (CertDigest) plus issuer name and serial number (IssuerSerial), with an
 * optional URI attribute, and IsMatch tests whether a given X.509 certificate fits it.
 * TElXMLNoticeReference holds an organization string and a list of integer notice numbers, stored
 * as Organization and NoticeNumbers child elements. Both share one protocol: LoadFromXML clears
 * first, checks the element name case-insensitively and the namespace exactly, then reads
 * children; SaveToXML builds a fresh element, records it in FXMLElement, and either lets a
 * formatter place children or appends them directly. Each type has a nested MetaClass singleton
 * that acts as a factory for it.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

using SBUtils;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLCore;
using SBX509;
using SBRDN;
using SBXMLSec;
using SBHashFunction;
using SBCryptoProv;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class TElXMLCertID : TElXMLAdESElement
	{
		/// <summary>
		/// Holds the certificate digest together with the URI of the algorithm that produced it;
		/// IsMatch recomputes the digest from a candidate certificate and compares.
		/// </summary>
		protected TElXMLDigestAlgAndValue FCertDigest;

		protected TElXMLIssuerSerial FIssuerSerial;

		protected string FURI;

		/// <summary>
		/// Throws when FVersion is 1, so an element of that version never holds a URI; LoadFromXML
		/// and SaveToXML skip the attribute for the same version.
		/// </summary>
		protected void SetURI(string Value)
		{
			if (FVersion == 1)
			{
				throw new EElXMLAdESError("Property not supported in specified XAdES version.");
			}
			FURI = Value;
		}

		/// <summary>
		/// Both children are created here, so CertDigest and IssuerSerial are non-null after
		/// construction unless replaced through their setters; IssuerSerial gets this element's
		/// namespace.
		/// </summary>
		public TElXMLCertID(short AVersion, string AName, bool SupportedV141)
			: base(AVersion, AName, SupportedV141)
		{
			FCertDigest = new TElXMLDigestAlgAndValue(AVersion, "CertDigest");
			FIssuerSerial = new TElXMLIssuerSerial("IssuerSerial", FNamespaceURI, "");
			FURI = "";
		}

		/// <summary>
		/// Clears the children in place instead of replacing them, so CertDigest or IssuerSerial
		/// objects that callers already hold stay attached to this element.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FCertDigest.Clear();
			FIssuerSerial.Clear();
			FURI = "";
		}

		/// <summary>
		/// URI is not considered, so an element that has only a URI still counts as empty.
		/// </summary>
		public override bool IsEmpty()
		{
			return FCertDigest.IsEmpty() && FIssuerSerial.IsEmpty();
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement o = null;
			// Clear runs before validation, so an element that is then rejected still leaves this
			// object emptied.
			Clear();
			if (Element == null)
			{
				throw new EElXMLAdESError("No XML element available.");
			}
			if (Element is TElXMLDOMElement)
			{
				// The local name is compared case-insensitively against FName.
				if (!(SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(FName)))
				{
					throw new EElXMLAdESError("Invalid XML element.");
				}
			}
			// The namespace must match exactly, unlike the name check above.
			if (Element.NamespaceURI != FNamespaceURI)
			{
				throw new EElXMLAdESError("Invalid XML element.");
			}
			FXMLElement = Element;
			// For version 1, any URI attribute present in the input is dropped.
			if (FVersion == 1)
			{
				FURI = "";
			}
			else
			{
				FURI = Element["URI"];
			}
			// A missing CertDigest or IssuerSerial child is tolerated; that part stays cleared.
			o = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertDigest", FNamespaceURI);
			if (o != null)
			{
				FCertDigest.LoadFromXML(o);
			}
			o = SBXMLSec.__Global.FindChildElementXAdES(Element, "IssuerSerial", FNamespaceURI);
			if (o != null)
			{
				FIssuerSerial.LoadFromXML(o);
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement result = null;
			if (Document == null)
			{
				throw new EElXMLAdESError("No XML document available.");
			}
			result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = result;
			// The attribute is written only when the version allows it and a URI is set, so an
			// empty URI never produces an empty URI attribute.
			if ((FVersion != 1) && ((FURI ?? "").Length > 0))
			{
				result["URI"] = FURI;
			}
			// Both branches add the children in the same order: CertDigest first, then
			// IssuerSerial.
			if (Formatter != null)
			{
				Formatter.AppendElement(result, FCertDigest, Document);
				Formatter.AppendElement(result, FIssuerSerial, Document);
			}
			else
			{
				result.AppendChild(FCertDigest.SaveToXML(Document));
				result.AppendChild(FIssuerSerial.SaveToXML(Document));
			}
			return result;
		}

		public bool IsMatch(TElX509Certificate Cert)
		{
			return this.IsMatch(Cert, false);
		}

		/// <summary>
		/// Runs three checks in order: digest, issuer name, serial number; the first failure
		/// returns false. For example, a CertID with the SHA-1 URI compares its stored bytes with
		/// the certificate's own SHA-1 hash. With LiberalMode true and an empty stored serial, a
		/// matching digest and issuer are enough.
		/// </summary>
		public bool IsMatch(TElX509Certificate Cert, bool LiberalMode)
		{
			if (Cert == null)
			{
				return false;
			}
			// SHA-1 and MD5 use the certificate's own hash getters converted to raw bytes; any
			// other URI is mapped to a hash algorithm and hashed over the whole encoded
			// certificate.
			if (CertDigest.DigestMethod == "http://www.w3.org/2000/09/xmldsig#sha1")
			{
				if (!SBUtils.__Global.CompareMem(CertDigest.DigestValue, SBUtils.__Global.DigestToBinary160(Cert.GetHashSHA1())))
				{
					return false;
				}
			}
			else if (CertDigest.DigestMethod == "http://www.w3.org/2001/04/xmldsig-more#md5")
			{
				if (!SBUtils.__Global.CompareMem(CertDigest.DigestValue, SBUtils.__Global.DigestToBinary128(Cert.GetHashMD5())))
				{
					return false;
				}
			}
			else
			{
				TElHashFunction HF = new TElHashFunction(SBXMLSec.__Global.DigestMethodToHashAlgorithm(SBXMLSec.__Global.URIToDigestMethod(CertDigest.DigestMethod)), null);
				try
				{
					HF.Update(Cert.CertificateBinary, 0, Cert.CertificateSize);
					if (!SBUtils.__Global.CompareMem(CertDigest.DigestValue, HF.Finish()))
					{
						return false;
					}
				}
				finally
				{
					// The hash object is released on both the success and the failure path.
					object o = HF;
					SBUtils.__Global.FreeAndNil(ref o);
					HF = o as TElHashFunction;
				}
			}
			// Issuer names are compared with the non-strict string comparison from SBRDN.
			if (!SBRDN.__Global.NonstrictCompareRDNAsStrings(IssuerSerial.IssuerRDN, Cert.IssuerRDN))
			{
				return false;
			}
			byte[] Serial = IssuerSerial.SerialNumber;
			// In liberal mode a missing or zero-length stored serial skips the serial comparison.
			if (LiberalMode && ((Serial == null) || (Serial.Length == 0)))
			{
				return true;
			}
			// Both serials pass through the same ToCryptoBinary conversion, so the two sides are
			// compared in one form.
			return SBUtils.__Global.CompareMem(SBXMLSec.__Global.ToCryptoBinary(Cert.SerialNumber), SBXMLSec.__Global.ToCryptoBinary(IssuerSerial.SerialNumber));
		}

		/// <summary>
		/// Returns the shared singleton so callers can create further elements of this exact type.
		/// </summary>
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		public TElXMLDigestAlgAndValue CertDigest
		{
			get
			{
				return FCertDigest;
			}
			set
			{
				FCertDigest = value;
			}
		}

		public TElXMLIssuerSerial IssuerSerial
		{
			get
			{
				return FIssuerSerial;
			}
			set
			{
				FIssuerSerial = value;
			}
		}

		public string URI
		{
			get
			{
				return FURI;
			}
			set
			{
				SetURI(value);
			}
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			internal static readonly TElXMLCertID.MetaClass instance = new TElXMLCertID.MetaClass();

			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLCertID);
				}
			}

			public override Object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLCertID(AVersion, AName, SupportedV141);
			}

			public Object @new(short AVersion, string AName)
			{
				return new TElXMLCertID(AVersion, AName);
			}

			public Object @new(short AVersion)
			{
				return new TElXMLCertID(AVersion);
			}
		}
	}
	
	/// <summary>
	/// Holds an organization name and an ordered list of integer notice numbers.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLNoticeReference : TElXMLAdESElement
	{
		protected int[] FNoticeNumbers;
		
		protected string FOrganization;
		
		public override void Clear()
		{
			base.Clear();
			FOrganization = "";
			SBUtils.__Global.SetLength(ref FNoticeNumbers, 0);
		}

		public override bool IsEmpty()
		{
			// Null fields are treated as empty, so an object with neither field set reports empty.
			return ((FOrganization ?? "").Length == 0) && ((FNoticeNumbers ?? new int[]{}).Length == 0);
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement o = null;
			int Count = 0;
			TElXMLDOMNode Node = null;
			Clear();
			if (Element == null)
			{
				throw new EElXMLAdESError("No XML element available.");
			}
			if (Element is TElXMLDOMElement)
			{
				if (!(SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(FName)))
				{
					throw new EElXMLAdESError("Invalid XML element.");
				}
			}
			if (Element.NamespaceURI != FNamespaceURI)
			{
				throw new EElXMLAdESError("Invalid XML element.");
			}
			FXMLElement = Element;
			o = SBXMLSec.__Global.FindChildElementXAdES(Element, "Organization", FNamespaceURI);
			if (o != null)
			{
				FOrganization = SBXMLUtils.__Global.GetStrictTextFromXMLElement(o);
			}

			o = SBXMLSec.__Global.FindChildElementXAdES(Element, "NoticeNumbers", FNamespaceURI);
			// Reads the numbers in two passes over the same children. The first pass counts the
			// int elements (name compared in lower case) to size the array, and the second pass
			// parses and stores them. For example, children <int>3</int>, a non-int element and
			// <int>7</int> give Count 2 and FNoticeNumbers {3, 7}.
			if (o != null)
			{
				Count = 0;
				Node = o.FirstChild;
				while (Node != null)
				{
					if (Node.NodeType == 1)
					{
						if (SBUtils.__Global.LowerCase(Node.LocalName) == "int")
						{
							Count++;
						}
					}
					Node = Node.NextSibling;
				}
				SBUtils.__Global.SetLength(ref FNoticeNumbers, Count);
				Count = 0;
				Node = o.FirstChild;
				while (Node != null)
				{
					if (Node.NodeType == 1)
					{
						if (SBUtils.__Global.LowerCase(Node.LocalName) == "int")
						{
							int Number = SBUtils.__Global.StrToInt(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Node as TElXMLDOMElement));
							FNoticeNumbers[Count] = Number;
							Count++;
						}
					}
					Node = Node.NextSibling;
				}
				// Sets the length to the number actually stored; over the same child list both
				// passes count alike.
				SBUtils.__Global.SetLength(ref FNoticeNumbers, Count);
			}
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement result = null;
			TElXMLDOMElement NoticeNumbers = null;
			TElXMLDOMElement IntElement = null;
			if (Document == null)
			{
				throw new EElXMLAdESError("No XML document available.");
			}
			result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = result;
			// Organization is always written, even when empty; this variable is reused for the
			// NoticeNumbers element below.
			NoticeNumbers = Document.CreateElementNS(FNamespaceURI, "Organization");
			if (Formatter != null)
			{
				Formatter.AppendElementWithText(result, NoticeNumbers, FOrganization, 0);
			}
			else
			{
				result.AppendChild(NoticeNumbers);
				SBXMLUtils.__Global.AddTextToXMLElement(FOrganization, NoticeNumbers);
			}
			NoticeNumbers = Document.CreateElementNS(FNamespaceURI, "NoticeNumbers");
			// With a formatter, result is pushed while the int children are added to
			// NoticeNumbers, and NoticeNumbers is attached to result only after Pop.
			if (Formatter != null)
			{
				Formatter.Push(result);
			}
			// A null array yields an empty NoticeNumbers element.
			int NumberCount = (FNoticeNumbers != null) ? FNoticeNumbers.Length : 0;
			for (int I = 0; I < NumberCount; I++)
			{
				IntElement = Document.CreateElementNS(FNamespaceURI, "int");
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(NoticeNumbers, IntElement, SBUtils.__Global.IntToStr(FNoticeNumbers[I]), 0);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(SBUtils.__Global.IntToStr(FNoticeNumbers[I]), IntElement);
					NoticeNumbers.AppendChild(IntElement);
				}
			}
			if (Formatter != null)
			{
				Formatter.Pop();
				Formatter.AppendElement(result, NoticeNumbers);
			}
			else
			{
				result.AppendChild(NoticeNumbers);
			}
			return result;
		}
		
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		public TElXMLNoticeReference(short AVersion)
			: base(AVersion)
		{
		}
		
		public TElXMLNoticeReference(short AVersion, string AName)
			: base(AVersion, AName)
		{
		}
		
		public TElXMLNoticeReference(short AVersion, string AName, bool SupportedV141)
			: base(AVersion, AName, SupportedV141)
		{
		}
		
		public string Organization
		{
			get
			{
				return FOrganization;
			}
			set
			{
				FOrganization = value;
			}
		}

		public int[] NoticeNumbers
		{
			get
			{
				return FNoticeNumbers;
			}
			set
			{
				FNoticeNumbers = value;
			}
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			internal static readonly TElXMLNoticeReference.MetaClass instance = new TElXMLNoticeReference.MetaClass();
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLNoticeReference);
				}
			}

			public override Object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLNoticeReference(AVersion, AName, SupportedV141);
			}

			public Object @new(short AVersion, string AName)
			{
				return new TElXMLNoticeReference(AVersion, AName);
			}

			public Object @new(short AVersion)
			{
				return new TElXMLNoticeReference(AVersion);
			}
		}
	}
}
