/*
 * Models several XAdES signature properties as DOM-backed objects: signer roles, complete
 * certificate references, CRL references and their identifiers, plus a list type that builds CRL
 * references from CRL objects. Each element class follows the same cycle. LoadFromXML clears the
 * object, checks that the element's local name (case-insensitively) and namespace match its own,
 * then fills child lists or fields. SaveToXML builds a fresh element, optionally through a
 * formatter, and records it as FXMLElement. Each nested MetaClass is a singleton factory for its
 * outer class, and TElXMLCRLRefs.AddCRL hashes an encoded CRL and copies its issuer, update time
 * and number into a new TElXMLCRLRef that IsMatch later compares against a CRL.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;
using SBConstants;
using SBRDN;
using SBCRL;
using SBX509;
using SBXMLUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLSec;
using SBXMLEnc;
using SBXMLSig;

namespace SBXMLAdES
{
	[ComVisible(true)]
	public partial class TElXMLSignerRole : TElXMLAdESElement
	{
		/// <summary>
		/// Both role lists are created here, and this class only empties or refills them
		/// afterwards, so ClaimedRoles and CertifiedRoles do not return null.
		/// </summary>
		public TElXMLSignerRole(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FClaimedRoles = new TElXMLClaimedRolesList();
			FCertifiedRoles = new TElXMLCertifiedRolesList();
		}

		/// <summary>
		/// Copies the base state and then both role lists, passing this object's version to the
		/// list copies. Any source that is not a signer role is rejected before anything is
		/// changed.
		/// </summary>
		public override void Assign(TElXMLAdESElement Source)
		{
			if (!(Source is TElXMLSignerRole))
				throw new EElXMLAdESError("Invalid type cast");
			base.Assign(Source);

			FClaimedRoles.Assign(((TElXMLSignerRole)Source).FClaimedRoles, FVersion);
			FCertifiedRoles.Assign(((TElXMLSignerRole)Source).FCertifiedRoles, FVersion);
		}

		public override void Clear()
		{
			base.Clear();
			FClaimedRoles.Clear();
			FCertifiedRoles.Clear();
		}

		/// <summary>
		/// Only the two role lists are checked, so base-class state alone never makes a signer role
		/// non-empty.
		/// </summary>
		public override bool IsEmpty()
		{
			return FClaimedRoles.Count == 0 && FCertifiedRoles.Count == 0;
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Clearing first means a load always starts from empty lists, even when the element is
			// rejected just below.
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
			// The local name is compared case-insensitively against FName, while the namespace URI
			// must match exactly.
			if (!(Element is TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName) || Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");
			FXMLElement = Element;

			// A missing ClaimedRoles child is allowed and simply leaves the claimed list empty.
			TElXMLDOMElement child = SBXMLSec.__Global.FindChildElementXAdES(Element, "ClaimedRoles", FNamespaceURI);
			if (child != null)
			{
				TElXMLDOMNode c = child.FirstChild;
				while (c != null)
				{
					// Only element nodes (DOM node type 1) named ClaimedRole in any letter case
					// are loaded; text, comments and other elements are skipped.
					if (c.NodeType == 1 && (SBUtils.__Global.LowerCase(c.LocalName) == "claimedrole"))
					{
						TElXMLClaimedRole Role = new TElXMLClaimedRole(FVersion);
						try
						{
							Role.LoadFromXML(c as TElXMLDOMElement);
							FClaimedRoles.Add(Role);
						}
						catch
						{
							// A role that fails to load is freed and the exception rethrown. Roles
							// added before it stay in the list, so a failed load can leave a
							// partly filled object.
							object obj = Role;
							SBUtils.__Global.FreeAndNil(ref obj);
							throw;
						}
					}
					c = c.NextSibling;
				}
			}

			// Certified roles are read the same way as claimed roles, with the same partial result
			// when an entry fails.
			child = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertifiedRoles", FNamespaceURI);
			if (child != null)
			{
				TElXMLDOMNode c = child.FirstChild;
				while (c != null)
				{
					if (c.NodeType == 1 && (SBUtils.__Global.LowerCase(c.LocalName) == "certifiedrole"))
					{
						TElXMLCertifiedRole Role = new TElXMLCertifiedRole(FVersion);
						try
						{
							Role.LoadFromXML(c as TElXMLDOMElement);
							FCertifiedRoles.Add(Role);
						}
						catch
						{
							object obj = Role;
							SBUtils.__Global.FreeAndNil(ref obj);
							throw;
						}
					}
					c = c.NextSibling;
				}
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			// The new element replaces FXMLElement on every save, whatever element an earlier load
			// or save stored there.
			TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;

			TElXMLDOMElement child;

			// The container is written only for a non-empty list, so an object without claimed
			// roles produces no ClaimedRoles child.
			if (FClaimedRoles.Count > 0)
			{
				child = Document.CreateElementNS(FNamespaceURI, "ClaimedRoles");
				// With a formatter, Push and Pop bracket the appending of items to the container,
				// and the container is attached to Result only after Pop.
				if (Formatter != null)
					Formatter.Push(Result);
				for (int i = 0; i < FClaimedRoles.Count; i++)
				{
					// Each item's element name is overwritten before saving, so claimed roles are
					// always emitted as ClaimedRole whatever name they were created with.
					FClaimedRoles[i].FName = "ClaimedRole";
					if (Formatter != null)
						Formatter.AppendElement(child, FClaimedRoles[i], Document);
					else
					{
						TElXMLDOMElement el = FClaimedRoles[i].SaveToXML(Document);
						child.AppendChild(el);
					}
				}
				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(Result, child);
				}
				else
					Result.AppendChild(child);
			}

			if (FCertifiedRoles.Count > 0)
			{
				child = Document.CreateElementNS(FNamespaceURI, "CertifiedRoles");
				if (Formatter != null)
					Formatter.Push(Result);
				// Items are reached through the TElXMLEncapsulatedPKIDataList indexer and each is
				// renamed CertifiedRole before it is written.
				for (int i = 0; i < FCertifiedRoles.Count; i++)
				{
					((TElXMLEncapsulatedPKIDataList)FCertifiedRoles)[i].FName = "CertifiedRole";
					if (Formatter != null)
						Formatter.AppendElement(child, ((TElXMLEncapsulatedPKIDataList)FCertifiedRoles)[i], Document);
					else
					{
						TElXMLDOMElement el = ((TElXMLEncapsulatedPKIDataList)FCertifiedRoles)[i].SaveToXML(Document);
						child.AppendChild(el);
					}
				}
				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(Result, child);
				}
				else
					Result.AppendChild(child);
			}

			return Result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		public TElXMLClaimedRolesList ClaimedRoles
		{
			get
			{
				return FClaimedRoles;
			}
		}

		public TElXMLCertifiedRolesList CertifiedRoles
		{
			get
			{
				return FCertifiedRoles;
			}
		}

		protected TElXMLClaimedRolesList FClaimedRoles;
		protected TElXMLCertifiedRolesList FCertifiedRoles;

		new
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}

			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			/// <summary>
			/// Created once with the type and returned by both Instance and GetMetaClass.
			/// </summary>
			internal static readonly MetaClass instance = new MetaClass();

			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLSignerRole);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLSignerRole(AVersion, AName, SupportedV141);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLSignerRole(AVersion, AName);
			}

			public object @new(short AVersion)
			{
				return new TElXMLSignerRole(AVersion);
			}
		}
	}

	[ComVisible(true)]
	public partial class TElXMLCompleteCertificateRefs : TElXMLAdESElement
	{
		/// <summary>
		/// The reference list is created here and afterwards only cleared or refilled by this
		/// class, so CertRefs does not return null.
		/// </summary>
		public TElXMLCompleteCertificateRefs(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FCertRefs = new TElXMLCertIDList();
		}

		public override void Clear()
		{
			base.Clear();
			FID = "";
			FCertRefs.Clear();
		}

		/// <summary>
		/// An object with neither an Id nor any certificate reference counts as empty.
		/// </summary>
		public override bool IsEmpty()
		{
			return (String.IsNullOrEmpty(FID) && FCertRefs.Count == 0);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
			if (!(Element is TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName) || Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");
			FXMLElement = Element;

			// The Id attribute is read before the child references.
			FID = Element["Id"];
			TElXMLDOMElement child = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertRefs", FNamespaceURI);
			if (child != null)
			{
				TElXMLDOMNode c = child.FirstChild;
				while (c != null)
				{
					// Only element children named Cert in any case become TElXMLCertID entries. A
					// failing entry is freed and rethrown, leaving earlier entries loaded.
					if (c.NodeType == 1 && (SBUtils.__Global.LowerCase(c.LocalName) == "cert"))
					{
						TElXMLCertID CertRef = new TElXMLCertID(FVersion);
						try
						{
							CertRef.LoadFromXML(c as TElXMLDOMElement);
							FCertRefs.Add(CertRef);
						}
						catch
						{
							object obj = CertRef;
							SBUtils.__Global.FreeAndNil(ref obj);
							throw;
						}
					}
					c = c.NextSibling;
				}
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;

			// The Id attribute is written only when non-empty, so a null or empty ID omits it.
			if (FID != null && FID.Length > 0)
				Result["Id"] = FID;

			// Unlike the signer-role containers, CertRefs is always written, so an empty list
			// still yields an empty CertRefs child.
			TElXMLDOMElement child = Document.CreateElementNS(FNamespaceURI, "CertRefs");
			if (Formatter != null)
				Formatter.Push(Result);
			for (int i = 0; i < FCertRefs.Count; i++)
			{
				if (Formatter != null)
					Formatter.AppendElement(child, FCertRefs[i], Document);
				else
				{
					TElXMLDOMElement el = FCertRefs[i].SaveToXML(Document);
					child.AppendChild(el);
				}
			}
			if (Formatter != null)
			{
				Formatter.Pop();
				Formatter.AppendElement(Result, child);
			}
			else
				Result.AppendChild(child);

			return Result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		public string ID
		{
			get
			{
				return FID;
			}
			set
			{
				FID = value;
			}
		}

		public TElXMLCertIDList CertRefs
		{
			get
			{
				return FCertRefs;
			}
		}

		protected string FID;
		protected TElXMLCertIDList FCertRefs;

		/// <summary>
		/// Singleton factory for TElXMLCompleteCertificateRefs, built the same way as the
		/// signer-role factory.
		/// </summary>
		new
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}

			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static readonly MetaClass instance = new MetaClass();

			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLCompleteCertificateRefs);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLCompleteCertificateRefs(AVersion, AName, SupportedV141);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLCompleteCertificateRefs(AVersion, AName);
			}

			public object @new(short AVersion)
			{
				return new TElXMLCompleteCertificateRefs(AVersion);
			}
		}
	}

	[ComVisible(true)]
	public partial class TElXMLCRLIdentifier : TElXMLAdESElement
	{
		public TElXMLCRLIdentifier(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			// A number of -1 marks an absent CRL number; both the constructor and Clear set it.
			FNumber = -1;
		}

		public override void Clear()
		{
			base.Clear();
			FIssuer = "";
			FIssueTime = "";
			FNumber = -1;
			FURI = "";
		}

		public override bool IsEmpty()
		{
			// Empty means no issuer, URI or issue time and a negative number. A number of 0
			// already makes the identifier non-empty.
			return (String.IsNullOrEmpty(FIssuer) && String.IsNullOrEmpty(FURI) && String.IsNullOrEmpty(FIssueTime) && FNumber < 0);
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
			if (!(Element is TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName) || Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");
			FXMLElement = Element;

			FURI = Element["URI"];
			// The issuer text is kept exactly as read, while the IssueTime and Number texts are
			// trimmed first.
			TElXMLDOMElement child = SBXMLSec.__Global.FindChildElementXAdES(Element, "Issuer", FNamespaceURI);
			if (child != null)
				FIssuer = SBXMLUtils.__Global.GetStrictTextFromXMLElement(child);

			child = SBXMLSec.__Global.FindChildElementXAdES(Element, "IssueTime", FNamespaceURI);
			if (child != null)
				FIssueTime = SBUtils.__Global.Trim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(child));

			// StrToIntDef falls back to the current FNumber, which Clear set to -1. For example, "
			// 42 " trims and parses to 42, while "x" leaves the number at -1, meaning absent.
			child = SBXMLSec.__Global.FindChildElementXAdES(Element, "Number", FNamespaceURI);
			if (child != null)
				FNumber = SBUtils.__Global.StrToIntDef(SBUtils.__Global.Trim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(child)), FNumber);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;

			if (FURI != null && FURI.Length > 0)
				Result["URI"] = FURI;
			// Issuer and IssueTime are always written, even when empty, since nothing here tests
			// them before creating the children.
			TElXMLDOMElement child = Document.CreateElementNS(FNamespaceURI, "Issuer");
			if (Formatter != null)
				Formatter.AppendElementWithText(Result, child, FIssuer, 0);
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement(FIssuer, child);
				Result.AppendChild(child);
			}
			child = Document.CreateElementNS(FNamespaceURI, "IssueTime");
			if (Formatter != null)
				Formatter.AppendElementWithText(Result, child, FIssueTime, 0);
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement(FIssueTime, child);
				Result.AppendChild(child);
			}

			// Number is written only when non-negative. With Number = 7 the element carries the
			// text 7, and with -1 it is left out.
			if (Number >= 0)
			{
				child = Document.CreateElementNS(FNamespaceURI, "Number");
				if (Formatter != null)
					Formatter.AppendElementWithText(Result, child, SBUtils.__Global.IntToStr(Number), 0);
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(SBUtils.__Global.IntToStr(Number), child);
					Result.AppendChild(child);
				}
			}

			return Result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		public String Issuer
		{
			get
			{
				return FIssuer;
			}
			set
			{
				FIssuer = value;
			}
		}

		public String IssueTime
		{
			get
			{
				return FIssueTime;
			}
			set
			{
				FIssueTime = value;
			}
		}

		/// <summary>
		/// Converts to and from the IssueTime string, so the XML date-time text remains the only
		/// stored form of the time.
		/// </summary>
		public DateTime IssueTimeUTC
		{
			get
			{
				return GetIssueTimeUTC();
			}
			set
			{
				SetIssueTimeUTC(value);
			}
		}

		public int Number
		{
			get
			{
				return FNumber;
			}
			set
			{
				FNumber = value;
			}
		}

		public String URI
		{
			get
			{
				return FURI;
			}
			set
			{
				FURI = value;
			}
		}

		/// <summary>
		/// The stored text is parsed on every read rather than cached as a DateTime.
		/// </summary>
		protected DateTime GetIssueTimeUTC()
		{
			return SBXMLUtils.__Global.XMLStringToDateTime(FIssueTime);
		}

		protected void SetIssueTimeUTC(DateTime Value)
		{
			FIssueTime = SBXMLUtils.__Global.DateTimeToXMLString(Value);
		}

		protected string FIssuer;
		protected string FIssueTime;
		protected int FNumber;
		protected string FURI;

		/// <summary>
		/// Singleton factory for TElXMLCRLIdentifier, built the same way as the other factories
		/// here.
		/// </summary>
		new
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}

			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static readonly MetaClass instance = new MetaClass();

			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLCRLIdentifier);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLCRLIdentifier(AVersion, AName, SupportedV141);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLCRLIdentifier(AVersion, AName);
			}

			public object @new(short AVersion)
			{
				return new TElXMLCRLIdentifier(AVersion);
			}
		}
	}

	[ComVisible(true)]
	public partial class TElXMLCRLRef : TElXMLAdESElement
	{
		public TElXMLCRLRef(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			// Only the digest part is created up front; the CRL identifier stays null until it is
			// first read through CRLIdentifier.
			FDigestAlgAndValue = new TElXMLDigestAlgAndValue(AVersion);
		}

		public override void Clear()
		{
			base.Clear();
			FDigestAlgAndValue.Clear();
			// The identifier is freed and set to null rather than cleared, so the next
			// CRLIdentifier read creates a fresh one.
			object obj = FCRLIdentifier;
			SBUtils.__Global.FreeAndNil(ref obj);
			FCRLIdentifier = obj as TElXMLCRLIdentifier;
		}

		public override bool IsEmpty()
		{
			// A missing identifier counts as empty, so only the digest decides emptiness when none
			// has been created.
			return (FDigestAlgAndValue.IsEmpty() && (FCRLIdentifier == null || FCRLIdentifier.IsEmpty()));
		}

		/// <summary>
		/// Matches a CRL in two stages. The digest of its encoding, computed with the algorithm
		/// named by DigestMethod, must equal DigestValue. Then the stored issuer text, parsed into
		/// an RDN, must match the CRL issuer under a non-strict comparison. A null CRL or any
		/// mismatch gives false, and IssueTime and Number are not compared.
		/// </summary>
		public bool IsMatch(TElCertificateRevocationList ACRL)
		{
			bool Result = false;

			if (ACRL == null)
				return Result;

			int i = 0;

			// SaveToBuffer is called twice with the same buffer and length variable, and the
			// buffer is resized to i after each call. The hashed bytes are therefore those of the
			// second call, trimmed to its reported length.
			byte[] CRLBlob = null;
			ACRL.SaveToBuffer(ref CRLBlob, ref i);
			SBUtils.__Global.SetLength(ref CRLBlob, i);

			ACRL.SaveToBuffer(ref CRLBlob, ref i);
			SBUtils.__Global.SetLength(ref CRLBlob, i);

			CRLBlob = SBXMLSec.__Global.CalculateDigest(CRLBlob, SBXMLSec.__Global.URIToDigestMethod(DigestAlgAndValue.DigestMethod));

			if (!SBUtils.__Global.CompareMem(DigestAlgAndValue.DigestValue, CRLBlob))
				return Result;

			TElRelativeDistinguishedName DecIssuer = new TElRelativeDistinguishedName();
			try
			{
				// Reading CRLIdentifier here creates an empty identifier if none exists, so an
				// unset issuer is parsed from empty text.
				SBXMLSec.__Global.ExtractRDN(CRLIdentifier.Issuer, DecIssuer);
				if (!SBRDN.__Global.NonstrictCompareRDNAsStrings(DecIssuer, ACRL.Issuer))
					return Result;
			}
			finally
			{
			}

			return true;
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();

			if (Element == null)
				throw new EElXMLAdESError("No XML element available.");
			if (!(Element is TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName) || Element.NamespaceURI != FNamespaceURI)
				throw new EElXMLAdESError("Invalid XML element.");
			FXMLElement = Element;

			// Missing DigestAlgAndValue or CRLIdentifier children are allowed and leave those
			// parts cleared. The identifier is loaded through the property, which creates it on
			// demand.
			TElXMLDOMElement child = SBXMLSec.__Global.FindChildElementXAdES(Element, "DigestAlgAndValue", FNamespaceURI);
			if (child != null)
				FDigestAlgAndValue.LoadFromXML(child);

			child = SBXMLSec.__Global.FindChildElementXAdES(Element, "CRLIdentifier", FNamespaceURI);
			if (child != null)
				CRLIdentifier.LoadFromXML(child);
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLAdESError("No XML document available.");

			TElXMLDOMElement Result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = Result;

			TElXMLDOMElement child;

			// The digest element is always written, while the identifier is added only when it
			// exists and is non-empty.
			if (Formatter != null)
				Formatter.AppendElement(Result, FDigestAlgAndValue, Document);
			else
			{
				child = FDigestAlgAndValue.SaveToXML(Document);
				Result.AppendChild(child);
			}

			if (FCRLIdentifier != null && !FCRLIdentifier.IsEmpty())
			{
				if (Formatter != null)
					Formatter.AppendElement(Result, FCRLIdentifier, Document);
				else
				{
					child = FCRLIdentifier.SaveToXML(Document);
					Result.AppendChild(child);
				}
			}

			return Result;
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		public TElXMLDigestAlgAndValue DigestAlgAndValue
		{
			get
			{
				return FDigestAlgAndValue;
			}
		}

		public TElXMLCRLIdentifier CRLIdentifier
		{
			get
			{
				return GetCRLIdentifier();
			}
			set
			{
				FCRLIdentifier = value;
			}
		}

		protected TElXMLDigestAlgAndValue FDigestAlgAndValue;
		protected TElXMLCRLIdentifier FCRLIdentifier;

		/// <summary>
		/// Lazy creation uses this object's version; an identifier assigned through the setter
		/// keeps whatever version it was built with.
		/// </summary>
		protected TElXMLCRLIdentifier GetCRLIdentifier()
		{
			if (FCRLIdentifier == null)
				FCRLIdentifier = new TElXMLCRLIdentifier(FVersion);

			return FCRLIdentifier;
		}

		/// <summary>
		/// Singleton factory for TElXMLCRLRef, built the same way as the other factories here.
		/// </summary>
		new
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass() : base()
			{
			}

			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			internal static readonly MetaClass instance = new MetaClass();

			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLCRLRef);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLCRLRef(AVersion, AName, SupportedV141);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLCRLRef(AVersion, AName);
			}

			public object @new(short AVersion)
			{
				return new TElXMLCRLRef(AVersion);
			}
		}
	}

	/// <summary>
	/// Keeps CRL references in insertion order. Add turns a null into -1, Insert passes its
	/// arguments straight to the underlying list, and Delete and the indexer throw for indices
	/// outside 0..Count-1.
	/// </summary>
	[ComVisible(true)]
	public class TElXMLCRLRefs
	{
		public TElXMLCRLRefs()
		{
			FCRLRefs = new ArrayList();
		}

		public int AddCRL(TElCertificateRevocationList ACRL, short AXAdESVersion)
		{
			// Delegates with digest method 1.
			return AddCRL(ACRL, 1, AXAdESVersion);
		}

		/// <summary>
		/// Builds a reference from a CRL. The encoded CRL is hashed with DigestMethod, whose URI is
		/// stored beside the value, and the issuer, ThisUpdate time and CRL number extension are
		/// copied into the identifier. A null CRL adds nothing and returns -1; otherwise the new
		/// index is returned.
		/// </summary>
		public int AddCRL(TElCertificateRevocationList ACRL, short DigestMethod, short AXAdESVersion)
		{
			if (ACRL == null)
				return -1;

			// These encoding steps repeat those in TElXMLCRLRef.IsMatch, so a digest stored here
			// is computed over the same bytes a later match against the same CRL will hash.
			int i = 0;
			byte[] CRLBlob = null;
			ACRL.SaveToBuffer(ref CRLBlob, ref i);
			SBUtils.__Global.SetLength(ref CRLBlob, i);
			
			ACRL.SaveToBuffer(ref CRLBlob, ref i);
			SBUtils.__Global.SetLength(ref CRLBlob, i);

			TElXMLCRLRef CRLRef = new TElXMLCRLRef(AXAdESVersion);
			CRLRef.DigestAlgAndValue.DigestMethod = SBXMLSec.__Global.DigestMethodToURI(DigestMethod);
			CRLRef.DigestAlgAndValue.DigestValue = SBXMLSec.__Global.CalculateDigest(CRLBlob, DigestMethod);

			CRLRef.CRLIdentifier.Issuer = SBXMLSec.__Global.FormatRDN(ACRL.Issuer);
			// Going through IssueTimeUTC stores ThisUpdate as XML date-time text.
			CRLRef.CRLIdentifier.IssueTimeUTC = ACRL.ThisUpdate;
			CRLRef.CRLIdentifier.Number = ACRL.Extensions.CRLNumber.Number;

			return Add(CRLRef);
		}

		/// <summary>
		/// Returns the ArrayList index of the appended reference, for example 0 for the first one.
		/// </summary>
		public int Add(TElXMLCRLRef ACRLRef)
		{
			if (ACRLRef != null)
				return FCRLRefs.Add(ACRLRef);
			else
				return -1;
		}

		public void Insert(int Index, TElXMLCRLRef ACRLRef)
		{
			FCRLRefs.Insert(Index, ACRLRef);
		}

		public void Delete(int Index)
		{
			if (Index >= 0 && Index < Count)
				FCRLRefs.RemoveAt(Index);
			else
				throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}

		public void Clear()
		{
			FCRLRefs.Clear();
		}

		public int Count
		{
			get
			{
				return GetCount();
			}
		}

		/// <summary>
		/// IndexerName gives the indexer the metadata name CRLRef, which languages that see
		/// indexers as properties use.
		/// </summary>
		[IndexerName("CRLRef")]
		public TElXMLCRLRef this[int Index]
		{
			get
			{
				return GetCRLRef(Index);
			}
		}

		protected ArrayList FCRLRefs;

		protected int GetCount()
		{
			return FCRLRefs.Count;
		}

		/// <summary>
		/// Index must lie in 0..Count-1; with three entries, index 3 raises the out-of-bounds
		/// error.
		/// </summary>
		protected TElXMLCRLRef GetCRLRef(int Index)
		{
			if (Index >= 0 && Index < Count)
				return FCRLRefs[Index] as TElXMLCRLRef;
			else
				throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
		}
	}
}
