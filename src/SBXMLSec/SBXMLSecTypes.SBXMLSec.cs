/*
 * Reads and writes the XML Encryption AgreementMethod element, formats XML as it is built, and
 * maps certificate name attribute OIDs to short descriptor strings. On save, the AgreementMethod
 * item may be given a formatter; it then routes each child element through the formatter's append
 * calls and brackets the nested key infos with Push and Pop. The formatter tracks a nesting level
 * and a slash-separated path of ancestor names, and passes both to optional callbacks that may add
 * text around an element or rewrite its text. The descriptor map keeps an OID list and a
 * descriptor list aligned by index, plus a separate list that orders OIDs. Any edit to the map
 * switches its mode to Custom.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using SBX509;
using SBUtils;
using SBCryptoProv;
using SBASN1;
using SBConstants;

namespace SBXMLSec
{

#pragma warning disable 1591

	/// <summary>
	/// Holds one AgreementMethod: algorithm URI, optional nonce, optional digest method, and the
	/// originator and recipient key infos, which are created on first access.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLKeyInfoAgreementMethod : TElXMLKeyInfoItem
	{
		
		/// <summary>
		/// An empty or null value means the Algorithm attribute is left out on save.
		/// </summary>
		protected internal String FAlgorithm;
		
		protected internal String FDigestMethod;
		
		/// <summary>
		/// Holds the decoded nonce bytes, not base64 text; it is base64-encoded only when written.
		/// </summary>
		protected internal byte[] FKANonce;
		
		/// <summary>
		/// Null until first read through OriginatorKeyInfo; save skips it when null or empty.
		/// </summary>
		protected internal TElXMLKeyInfo FOriginatorKeyInfo;
		
		protected internal TElXMLKeyInfo FRecipientKeyInfo;
		
		/// <summary>
		/// Copied into each key info only when that key info is first created, so a later change
		/// here does not reach key infos that already exist.
		/// </summary>
		protected internal TElCustomCryptoProviderManager FCryptoProviderManager;
		
		protected internal override void  LoadFromXML(SBXMLCore.TElXMLDOMNode Element)
		{
			TElXMLKeyInfoAgreementMethod _ = this;
			// The scalar fields are reset before validation, so a failed or partial load leaves no
			// values from an earlier load; the key infos are not reset here.
			FAlgorithm = "";
			SBUtils.__Global.SetLength(ref FKANonce, 0);
			FDigestMethod = "";
			if (Element == null)
				throw new SBXMLDefs.EElXMLEncryptedDataStructureError("No XML element available.");
			// An element passes if it is a DOM element named AgreementMethod and is either in the
			// xenc namespace or has the prefix "xenc", even when bound to another namespace.
			if (!(Element is SBXMLCore.TElXMLDOMElement) ||
			    Element.LocalName != "AgreementMethod" ||
			    (Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#" && Element.Prefix != "xenc"))
				throw new SBXMLDefs.EElXMLEncryptedDataStructureError("Invalid XML element.");
			
			FAlgorithm = (Element as SBXMLCore.TElXMLDOMElement)["Algorithm"];
			SBXMLCore.TElXMLDOMElement e;
			e = __Global.FindChildElementEnc((Element as SBXMLCore.TElXMLDOMElement), "KA-Nonce");
			if (e != null)
				FKANonce = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(e));
			// DigestMethod is looked up with the signature-namespace finder, which matches the
			// save side that writes it in the XML Signature namespace.
			e = __Global.FindChildElementSig((Element as SBXMLCore.TElXMLDOMElement), "DigestMethod");
			if (e != null)
				FDigestMethod = e["Algorithm"];
			e = __Global.FindChildElementEnc((Element as SBXMLCore.TElXMLDOMElement), "OriginatorKeyInfo");
			if (e != null)
				_.OriginatorKeyInfo.LoadFromXML(e);
			e = __Global.FindChildElementEnc((Element as SBXMLCore.TElXMLDOMElement), "RecipientKeyInfo");
			if (e != null)
				_.RecipientKeyInfo.LoadFromXML(e);
		}
		
		/// <summary>
		/// Writes the children in a fixed order (KA-Nonce, DigestMethod, OriginatorKeyInfo,
		/// RecipientKeyInfo) and skips any part that is empty. Without a Formatter, children are
		/// appended directly.
		/// </summary>
		protected internal override SBXMLCore.TElXMLDOMNode SaveToXML(SBXMLCore.TElXMLDOMDocument Document, [DefaultParameterValue(null)] SBXMLCore.TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new SBXMLDefs.EElXMLError("No XML document available.");
			
			SBXMLCore.TElXMLDOMNode node;
			SBXMLCore.TElXMLDOMElement e;
			node = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "AgreementMethod");
			if ((FAlgorithm != null ? 
			     FAlgorithm.Length : 
			     0) > 0)
				(node as SBXMLCore.TElXMLDOMElement)["Algorithm"] = FAlgorithm;
			if ((FKANonce != null ? 
			     FKANonce.Length : 
			     0) > 0)
			{
				e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "KA-Nonce");
				string s;
				s = SBXMLUtils.__Global.ConvertToBase64String(FKANonce);
				if (Formatter != null)
					Formatter.AppendElementWithText((node as SBXMLCore.TElXMLDOMElement), e, s, 1);
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(s, e);
					node.AppendChild(e);
				}
			}
			if ((FDigestMethod != null ? 
			     FDigestMethod.Length : 
			     0) > 0)
			{
				e = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestMethod");
				e["Algorithm"] = FDigestMethod;
				if (Formatter != null)
					Formatter.AppendElement((node as SBXMLCore.TElXMLDOMElement), e);
				else
					node.AppendChild(e);
			}
			try
			{
				// Push adds AgreementMethod to the formatter's level and path, so the nested key
				// infos are formatted one level deeper; Pop removes it again.
				if (Formatter != null)
					Formatter.Push((node as SBXMLCore.TElXMLDOMElement));
				if ((FOriginatorKeyInfo != null ? 
				     !FOriginatorKeyInfo.IsEmpty() : 
				     false))
				{
					e = FOriginatorKeyInfo.SaveToXML(Document, Formatter);
					if (Formatter != null)
						Formatter.AppendElement((node as SBXMLCore.TElXMLDOMElement), e);
					else
						node.AppendChild(e);
				}
				if ((FRecipientKeyInfo != null ? 
				     !FRecipientKeyInfo.IsEmpty() : 
				     false))
				{
					e = FRecipientKeyInfo.SaveToXML(Document);
					if (Formatter != null)
						Formatter.AppendElement((node as SBXMLCore.TElXMLDOMElement), e);
					else
						node.AppendChild(e);
				}
				if (Formatter != null)
					Formatter.Pop();
			}
			catch
			{
				// Frees the partly built node so the caller never gets a half-written element,
				// then rethrows the original exception.
				Object TempObj = node;
				SBUtils.__Global.FreeAndNil(ref TempObj);
				node = TempObj as SBXMLCore.TElXMLDOMNode;
				throw;
			}
			return node;
		}
		
		/// <summary>
		/// Creates the recipient key info on demand and sets its name, namespace and prefix, so it
		/// is written as xenc:RecipientKeyInfo rather than a plain KeyInfo.
		/// </summary>
		protected internal TElXMLKeyInfo GetRecipientKeyInfo()
		{
			
			if (FRecipientKeyInfo == null)
			{
				FRecipientKeyInfo = new TElXMLKeyInfo();
				FRecipientKeyInfo.FCryptoProviderManager = FCryptoProviderManager;
				FRecipientKeyInfo.FName = "RecipientKeyInfo";
				FRecipientKeyInfo.FNamespaceURI = "http://www.w3.org/2001/04/xmlenc#";
				FRecipientKeyInfo.FPrefix = "xenc";
			}
			return FRecipientKeyInfo;
		}
		
		/// <summary>
		/// Same lazy creation as the recipient side, but named OriginatorKeyInfo.
		/// </summary>
		protected internal TElXMLKeyInfo GetOriginatorKeyInfo()
		{
			
			if (FOriginatorKeyInfo == null)
			{
				FOriginatorKeyInfo = new TElXMLKeyInfo();
				FOriginatorKeyInfo.CryptoProviderManager = FCryptoProviderManager;
				FOriginatorKeyInfo.FName = "OriginatorKeyInfo";
				FOriginatorKeyInfo.FNamespaceURI = "http://www.w3.org/2001/04/xmlenc#";
				FOriginatorKeyInfo.FPrefix = "xenc";
			}
			return FOriginatorKeyInfo;
		}
		
		public TElXMLKeyInfoAgreementMethod() : base()
		{
			
		}
		
		public String Algorithm
		{
			get
			{
				return FAlgorithm;
			}
			
			set
			{
				FAlgorithm = value;
			}
		}
		
		public String DigestMethod
		{
			get
			{
				return FDigestMethod;
			}
			
			set
			{
				FDigestMethod = value;
			}
		}
		
		public byte[] KANonce
		{
			get
			{
				return FKANonce;
			}
			
			set
			{
				FKANonce = value;
			}
		}
		
		public TElCustomCryptoProviderManager CryptoProviderManager
		{
			get
			{
				return FCryptoProviderManager;
			}
			
			set
			{
				FCryptoProviderManager = value;
			}
		}
		
		/// <summary>
		/// The getter never returns null. After a null is assigned, the next read creates a fresh,
		/// empty key info.
		/// </summary>
		public TElXMLKeyInfo OriginatorKeyInfo
		{
			get
			{
				TElXMLKeyInfoAgreementMethod _ = this;
				return _.GetOriginatorKeyInfo();
			}
			
			set
			{
				FOriginatorKeyInfo = value;
			}
		}
		
		public TElXMLKeyInfo RecipientKeyInfo
		{
			get
			{
				TElXMLKeyInfoAgreementMethod _ = this;
				return _.GetRecipientKeyInfo();
			}
			
			set
			{
				FRecipientKeyInfo = value;
			}
		}
	}
	
	/// <summary>
	/// Plain data holder with no logic of its own; nothing in this class acts on OwnPropertyNode.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLProperty
	{
		protected String FID;
		protected String FTarget;
		protected SBXMLCore.TElXMLDOMElement FPropertyNode;
		protected bool FOwnPropertyNode;
		public TElXMLProperty() : base()
		{
		}
		public String ID
		{
			get { return FID;}
			set { FID = value;}
		}
		public String Target
		{
			get { return FTarget;}
			set { FTarget = value;}
		}
		public SBXMLCore.TElXMLDOMElement PropertyNode
		{
			get { return FPropertyNode;}
			set { FPropertyNode = value;}
		}
		public bool OwnPropertyNode
		{
			get { return FOwnPropertyNode;}
			set { FOwnPropertyNode = value;}
		}
	}
	
	/// <summary>
	/// When callbacks are assigned, each append temporarily adds the parent to the path and raises
	/// the level by one. It calls the callback, then restores both in a finally block, so an
	/// exception in a callback cannot leave the path or level shifted.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLFormatter : SBXMLCore.TElXMLCustomFormatter
	{
		
		/// <summary>
		/// Push and Pop change the level persistently; the append methods only raise it for the
		/// length of a callback.
		/// </summary>
		protected int FLevel;
		
		/// <summary>
		/// Ancestor names joined by "/", e.g. "/ds:Signature/ds:SignedInfo"; the empty string means
		/// top level.
		/// </summary>
		protected String FPath;
		
		protected TSBXMLFormatElementEvent FOnFormatElement;
		
		protected TSBXMLFormatTextEvent FOnFormatText;
		
		/// <summary>
		/// Known namespaces map to fixed prefixes whatever prefix the element really has, so
		/// callback paths stay the same across documents. For example, SignedInfo in the XML
		/// Signature namespace gives "ds:SignedInfo". Other elements use NodeName, and null gives
		/// "".
		/// </summary>
		protected String GetElementName(SBXMLCore.TElXMLDOMElement Element)
		{
			if (Element == null)
				return "";
			if (Element.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#")
				return "ds:" + Element.LocalName;
			else if (Element.NamespaceURI == "http://www.w3.org/2001/04/xmlenc#")
				return "xenc:" + Element.LocalName;
			else if (Element.NamespaceURI == "http://www.w3.org/2002/07/decrypt#")
				return "http://www.w3.org/2002/07/decrypt#:" + Element.LocalName;
			else if (Element.NamespaceURI == "http://www.w3.org/2001/10/xml-exc-c14n#")
				return "ec:" + Element.LocalName;
			else if (Element.NamespaceURI == "http://uri.etsi.org/01903/v1.1.1#")
				return "xades_v111:" + Element.LocalName;
			else if (Element.NamespaceURI == "http://uri.etsi.org/01903/v1.2.2#")
				return "xades_v122:" + Element.LocalName;
			else if (Element.NamespaceURI == "http://uri.etsi.org/01903/v1.3.2#")
				return "xades_v132:" + Element.LocalName;
			else if (Element.NamespaceURI == "http://uri.etsi.org/01903/v1.4.1#")
				return "xades_v141:" + Element.LocalName;
			else
				return Element.NodeName;
		}
		
		/// <summary>
		/// Example: with Path "/ds:Signature", Level 1 and Parent ds:SignedInfo, the callback gets
		/// "/ds:Signature/ds:SignedInfo" and 2. The prefix text goes into Parent before Child; the
		/// suffix text is added to Child itself.
		/// </summary>
		public override void  AppendElement(SBXMLCore.TElXMLDOMElement Parent, SBXMLCore.TElXMLDOMElement Child)
		{
			TElXMLFormatter _ = this;
			if (FOnFormatElement != null)
			{
				String tagPrefix = "";
				String tagSuffix = "";
				String prevPath = FPath;
				FPath = FPath + "/" + _.GetElementName(Parent);
				FLevel++;
				try
				{
					FOnFormatElement(this, Child, FLevel, FPath, ref tagPrefix, ref tagSuffix);
				}
				finally
				{
					FPath = prevPath;
					FLevel--;
				}
				if ((tagPrefix != null ? 
				     tagPrefix.Length : 
				     0) > 0)
					SBXMLUtils.__Global.AddTextToXMLElement(tagPrefix, Parent);
				Parent.AppendChild(Child);
				if ((tagSuffix != null ? 
				     tagSuffix.Length : 
				     0) > 0)
					SBXMLUtils.__Global.AddTextToXMLElement(tagSuffix, Child);
			}
			else
				Parent.AppendChild(Child);
		}
		
		/// <summary>
		/// Serializes Child through its own SaveToXML with this formatter, so its descendants are
		/// formatted at the raised level and path. With a null Parent, the path is not extended,
		/// prefix text is dropped and the node is returned unattached. A null node skips the
		/// callback and is returned as is.
		/// </summary>
		public override SBXMLCore.TElXMLDOMElement AppendElement(SBXMLCore.TElXMLDOMElement Parent, SBXMLCore.TElXMLCustomElement Child, SBXMLCore.TElXMLDOMDocument Document)
		{
			TElXMLFormatter _ = this;
			String tagPrefix;
			String tagSuffix;
			String prevPath;
			SBXMLCore.TElXMLDOMElement node;
			if (FOnFormatElement != null)
			{
				tagPrefix = "";
				tagSuffix = "";
				prevPath = FPath;
				if (Parent != null)
					FPath = FPath + "/" + _.GetElementName(Parent);
				FLevel++;
				try
				{
					node = Child.SaveToXML(Document, this);
					if (node != null)
						FOnFormatElement(this, node, FLevel, FPath, ref tagPrefix, ref tagSuffix);
				}
				finally
				{
					FPath = prevPath;
					FLevel--;
				}
				if (node == null)
					return node;
				if (Parent != null)
				{
					if ((tagPrefix != null ? 
					     tagPrefix.Length : 
					     0) > 0)
						SBXMLUtils.__Global.AddTextToXMLElement(tagPrefix, Parent);
					Parent.AppendChild(node);
				}
				if ((tagSuffix != null ? 
				     tagSuffix.Length : 
				     0) > 0)
					SBXMLUtils.__Global.AddTextToXMLElement(tagSuffix, node);
			}
			else
			{
				node = Child.SaveToXML(Document, this);
				if (Parent != null && node != null)
					Parent.AppendChild(node);
			}
			return node;
		}
		
		/// <summary>
		/// Without callbacks, the text is added and the child appended directly. Otherwise, with
		/// Path P and Level L, the text callback (through AppendText) sees "P/Parent/Child" at L+2,
		/// and the element callback then sees "P/Parent" at L+1.
		/// </summary>
		public override void  AppendElementWithText(SBXMLCore.TElXMLDOMElement Parent, SBXMLCore.TElXMLDOMElement Child, String ChildText, short ChildTextType)
		{
			TElXMLFormatter _ = this;
			if (FOnFormatElement == null && FOnFormatText == null)
			{
				SBXMLUtils.__Global.AddTextToXMLElement(ChildText, Child);
				Parent.AppendChild(Child);
			}
			else
			{
				String tagPrefix = "";
				String tagSuffix = "";
				String prevPath = FPath;
				FPath = FPath + "/" + _.GetElementName(Parent);
				FLevel++;
				try
				{
					AppendText(Child, ChildText, ChildTextType);
					if (FOnFormatElement != null)
						FOnFormatElement(this, Child, FLevel, FPath, ref tagPrefix, ref tagSuffix);
				}
				finally
				{
					FPath = prevPath;
					FLevel--;
				}
				if ((tagPrefix != null ? 
				     tagPrefix.Length : 
				     0) > 0)
					SBXMLUtils.__Global.AddTextToXMLElement(tagPrefix, Parent);
				Parent.AppendChild(Child);
				if ((tagSuffix != null ? 
				     tagSuffix.Length : 
				     0) > 0)
					SBXMLUtils.__Global.AddTextToXMLElement(tagSuffix, Child);
			}
		}
		
		/// <summary>
		/// The callback may replace the text through its ref argument; only the result is added to
		/// the element.
		/// </summary>
		public override void  AppendText(SBXMLCore.TElXMLDOMElement Parent, String Text, short TextType)
		{
			TElXMLFormatter _ = this;
			if (FOnFormatText != null)
			{
				String FormattedText;
				FormattedText = Text;
				String prevPath = FPath;
				FPath = FPath + "/" + _.GetElementName(Parent);
				FLevel++;
				try
				{
					FOnFormatText(this, ref FormattedText, TextType, FLevel, FPath);
				}
				finally
				{
					FPath = prevPath;
					FLevel--;
				}
				SBXMLUtils.__Global.AddTextToXMLElement(FormattedText, Parent);
			}
			else
				SBXMLUtils.__Global.AddTextToXMLElement(Text, Parent);
		}
		
		/// <summary>
		/// Works like the serializing AppendElement but places the node before ChildRef. Prefix
		/// text is inserted before ChildRef as well, so it sits directly ahead of the new node.
		/// </summary>
		public override void  InsertBefore(SBXMLCore.TElXMLDOMElement Parent, SBXMLCore.TElXMLDOMNode ChildRef, SBXMLCore.TElXMLCustomElement Child, SBXMLCore.TElXMLDOMDocument Document)
		{
			TElXMLFormatter _ = this;
			if (FOnFormatElement != null)
			{
				String tagPrefix = "";
				String tagSuffix = "";
				String prevPath = FPath;
				FPath = FPath + "/" + _.GetElementName(Parent);
				FLevel++;
				SBXMLCore.TElXMLDOMElement node;
				try
				{
					node = Child.SaveToXML(Document, this);
					FOnFormatElement(this, node, FLevel, FPath, ref tagPrefix, ref tagSuffix);
				}
				finally
				{
					FPath = prevPath;
					FLevel--;
				}
				if ((tagPrefix != null ? 
				     tagPrefix.Length : 
				     0) > 0)
					SBXMLUtils.__Global.InsertTextBeforeXMLElement(tagPrefix, Parent, ChildRef);
				Parent.InsertBefore(node, ChildRef);
				if ((tagSuffix != null ? 
				     tagSuffix.Length : 
				     0) > 0)
					SBXMLUtils.__Global.AddTextToXMLElement(tagSuffix, node);
			}
			else
				Parent.InsertBefore(Child.SaveToXML(Document, this), ChildRef);
		}
		
		/// <summary>
		/// Resets level and path so the formatter can be reused for another document.
		/// </summary>
		public override void  Clear()
		{
			FLevel = 0;
			FPath = "";
		}
		
		/// <summary>
		/// Must be paired with Pop around writing an element's children. The level always rises,
		/// but the path grows only for a non-null element.
		/// </summary>
		public override void  Push(SBXMLCore.TElXMLDOMElement Element)
		{
			TElXMLFormatter _ = this;
			FLevel++;
			if (Element != null)
				FPath = FPath + "/" + _.GetElementName(Element);
		}
		
		/// <summary>
		/// Cuts the path back to its last "/". For example, "/ds:Signature/ds:SignedInfo" becomes
		/// "/ds:Signature", and "/ds:Signature" becomes "".
		/// </summary>
		public override void  Pop()
		{
			FLevel--;
			int index;
			index = (FPath != null ? FPath.Length : 0);
			while (index > 0 && FPath[index - 1] != '/')
				index--;
			if (index > 0)
				FPath = FPath.Substring(0, (index - 1));
			else
				FPath = "";
		}
		
		public TElXMLFormatter() : base()
		{
		}
		
		public TSBXMLFormatElementEvent OnFormatElement
		{
			get {return FOnFormatElement;}
			set {FOnFormatElement = value;}
		}
		public TSBXMLFormatTextEvent OnFormatText
		{
			get {return FOnFormatText;}
			set {FOnFormatText = value;}
		}
		public int Level
		{
			get {return FLevel;}
			set {FLevel = value;}
		}
		public String Path
		{
			get {return FPath;}
			set {FPath = value;}
		}
	}
	
	/// <summary>
	/// One OID may have several descriptors, e.g. E, EMAIL and EMAILADDRESS for email.
	/// FindDescriptor returns the first added, which decides the name used for output, while
	/// FindOID accepts any of them.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLDescriptorMap
	{
		
		/// <summary>
		/// Must stay the same length as FDescriptors and aligned index by index; Add and RemoveAt
		/// change both together.
		/// </summary>
		protected ArrayList FOIDs;
		
		/// <summary>
		/// Entries give preferred positions of OIDs and may include empty-buffer placeholders left
		/// by SetOrder.
		/// </summary>
		protected ArrayList FOrders;
		
		protected SBStringList.TElStringList FDescriptors;
		
		/// <summary>
		/// Reports a preset only while the map is untouched since that preset was applied.
		/// </summary>
		protected TElXMLRDNCompatibilityMode FCompatibilityMode;
		
		protected String FSeparator;
		
		protected bool FReverseOrder;
		
		protected int GetCount()
		{
			return FOIDs.Count;
		}
		
		/// <summary>
		/// Does nothing if the mode is unchanged; otherwise clears both lists and refills them.
		/// Custom leaves the map empty. RFC and DotNET differ in that ST comes first for RFC and S
		/// for DotNET, and only DotNET fills the order list (email, CN, OU, O, L, ST, C at 0–6).
		/// The mode is assigned last because Add and SetOrder reset it to Custom.
		/// </summary>
		protected void SetCompatibilityMode(TElXMLRDNCompatibilityMode Value)
		{
			TElXMLDescriptorMap _ = this;
			if (FCompatibilityMode == Value)
				return;
			_.ClearOIDs();
			_.ClearOrders();
			if (Value == TElXMLRDNCompatibilityMode.RFC)
			{
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_COMMON_NAME, "CN");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_COUNTRY, "C");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_ORGANIZATION, "O");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_ORGANIZATION_UNIT, "OU");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_EMAIL, "E");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_EMAIL, "EMAIL");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_EMAIL, "EMAILADDRESS");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_LOCALITY, "L");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_STATE_OR_PROVINCE, "ST");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_STATE_OR_PROVINCE, "S");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_STREET_ADDRESS, "STREET");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_USER_ID, "UID");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_DOMAIN_COMPONENT, "DC");
			}
			else if (Value == TElXMLRDNCompatibilityMode.DotNET)
			{
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_COMMON_NAME, "CN");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_COUNTRY, "C");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_ORGANIZATION, "O");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_ORGANIZATION_UNIT, "OU");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_EMAIL, "E");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_EMAIL, "EMAIL");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_EMAIL, "EMAILADDRESS");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_LOCALITY, "L");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_STATE_OR_PROVINCE, "S");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_STATE_OR_PROVINCE, "ST");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_STREET_ADDRESS, "STREET");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_USER_ID, "UID");
				_.Add((byte[]) SBUtils.__Global.SB_CERT_OID_DOMAIN_COMPONENT, "DC");
				_.SetOrder(0, (byte[]) SBUtils.__Global.SB_CERT_OID_EMAIL);
				_.SetOrder(1, (byte[]) SBUtils.__Global.SB_CERT_OID_COMMON_NAME);
				_.SetOrder(2, (byte[]) SBUtils.__Global.SB_CERT_OID_ORGANIZATION_UNIT);
				_.SetOrder(3, (byte[]) SBUtils.__Global.SB_CERT_OID_ORGANIZATION);
				_.SetOrder(4, (byte[]) SBUtils.__Global.SB_CERT_OID_LOCALITY);
				_.SetOrder(5, (byte[]) SBUtils.__Global.SB_CERT_OID_STATE_OR_PROVINCE);
				_.SetOrder(6, (byte[]) SBUtils.__Global.SB_CERT_OID_COUNTRY);
			}
			FCompatibilityMode = Value;
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		
		public byte[] GetOID(int  Index)
		{
			// Out-of-range indexes raise EElXMLError instead of the list's own exception.
			if (Index >= 0 && Index < FOIDs.Count)
				return (FOIDs[Index] as byte[]);
			else
				throw new SBXMLDefs.EElXMLError(String.Format("Index out of bounds ({0}).", Index));
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		
		public String GetDescriptor(int  Index)
		{
			if (Index >= 0 && Index < FDescriptors.Count)
				return FDescriptors[Index];
			else
				throw new SBXMLDefs.EElXMLError(String.Format("Index out of bounds ({0}).", Index));
		}
		
		public TElXMLDescriptorMap() : base()
		{
			TElXMLDescriptorMap _ = this;
			FOIDs = new ArrayList();
			FOrders = new ArrayList();
			FDescriptors = new SBStringList.TElStringList();
			// Starting from Custom keeps the following RFC call from being skipped by its
			// same-mode check.
			FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
			_.SetCompatibilityMode(TElXMLRDNCompatibilityMode.RFC);
			FReverseOrder = true;
			FSeparator = ", ";
		}
		
		/// <summary>
		/// A null or empty OID is ignored silently; duplicate OIDs and descriptors are accepted.
		/// </summary>
		public void  Add(byte[] OID, String Descriptor)
		{
			if ((OID != null ? OID.Length : 0) == 0)
				return;
			FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
			FOIDs.Add(OID);
			FDescriptors.Add(Descriptor);
		}
		
		/// <summary>
		/// ArrayList.IndexOf compares byte arrays by reference, so only entries added with this
		/// same array instance, such as the shared constants, are removed. The mode becomes Custom
		/// even when nothing matches.
		/// </summary>
		public void  ClearOID(byte[] OID)
		{
			TElXMLDescriptorMap _ = this;
			FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
			int index;
			index = FOIDs.IndexOf(OID);
			while (index >= 0)
			{
				_.RemoveAt(index);
				index = FOIDs.IndexOf(OID);
			}
		}
		
		/// <summary>
		/// Ignores a negative index; only the OID and descriptor lists change, not the order list.
		/// </summary>
		public void  RemoveAt(int Index)
		{
			if (Index >= 0)
			{
				FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
				FOIDs.RemoveAt(Index);
				FDescriptors.RemoveAt(Index);
			}
		}
		
		/// <summary>
		/// Compares array contents and returns the first match, or "" when the OID is absent.
		/// </summary>
		public String FindDescriptor(byte[] OID)
		{
			int index;
			index = -1;
			int _stop1;
			_stop1 = FOIDs.Count - 1;
			for (int I = 0; I <= _stop1; I++)
			{
				if (SBUtils.__Global.CompareContent((FOIDs[I] as byte[]), OID ))
				{
					index = I;
					break;
				}
			}
			String descr;
			if (index >= 0)
				descr = FDescriptors[index];
			else
				descr = "";
			return descr;
		}
		
		/// <summary>
		/// Returns the OID of the first matching descriptor, or an empty buffer when none matches.
		/// </summary>
		public byte[] FindOID(String Descriptor)
		{
			int index;
			index = FDescriptors.IndexOf(Descriptor);
			byte[] oid;
			if (index >= 0)
				oid = (FOIDs[index] as byte[]);
			else
				oid = SBUtils.__Global.EmptyBuffer;
			return oid;
		}
		
		public void  ClearOIDs()
		{
			FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
			FOIDs.Clear();
			FDescriptors.Clear();
		}
		
		public void  ClearOrders()
		{
			FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
			FOrders.Clear();
		}
		
		/// <summary>
		/// Returns the OID's position in the order list, or -1; in DotNET mode, common name gives
		/// 1.
		/// </summary>
		public int GetOrder(byte[] OID)
		{
			int index;
			index = -1;
			int _stop1;
			_stop1 = FOrders.Count - 1;
			for (int I = 0; I <= _stop1; I++)
			{
				if (SBUtils.__Global.CompareContent((FOrders[I] as byte[]), OID ))
				{
					index = I;
					break;
				}
			}
			return index;
		}
		
		/// <summary>
		/// A negative Index appends. Inside the list, an equal entry is left as is, a placeholder
		/// is replaced, and anything else is shifted down by an insert. Past the end, placeholders
		/// pad the gap so the OID lands at Index: with Count 2, SetOrder(5, X) adds three
		/// placeholders, so X is at 5. With a gap of 256 or more, X is simply appended. Copies of X
		/// before Index are kept.
		/// </summary>
		public void  SetOrder(int Index, byte[] OID)
		{
			if ((OID != null ? OID.Length : 0) == 0)
				return;
			FCompatibilityMode = TElXMLRDNCompatibilityMode.Custom;
			if (Index < 0)
				FOrders.Add(OID);
			else if (Index < FOrders.Count)
			{
				if (!SBUtils.__Global.CompareContent((FOrders[Index] as byte[]), OID ))
				{
					if (SBUtils.__Global.CompareContent((FOrders[Index] as byte[]), SBUtils.__Global.EmptyBuffer ))
						FOrders[Index] = OID;
					else
						FOrders.Insert(Index, OID);
				}
			}
			else
			{
				if (Index - FOrders.Count < 256)
				{
					int _stop1;
					_stop1 = Index - FOrders.Count - 1;
					for (int I = 0; I <= _stop1; I++)
						FOrders.Add(SBUtils.__Global.EmptyBuffer);
				}
				FOrders.Add(OID);
			}
			int _stop2;
			_stop2 = (Index < 0 ? FOrders.Count : Index + 1);
			// Walks from the end down to Index + 1, removing later copies of this OID, so each OID
			// keeps a single place, the one just set. Going backwards keeps the indices still to
			// visit valid while items are removed. With a negative Index the loop is skipped, so
			// the OID just appended at the end stays.
			for (int I = FOrders.Count - 1; I >= _stop2; I--)
			{
				if (SBUtils.__Global.CompareContent((FOrders[I] as byte[]), OID ))
					FOrders.RemoveAt(I);
			}
		}
		
		public TElXMLRDNCompatibilityMode CompatibilityMode
		{
			get
			{
				return FCompatibilityMode;
			}
			
			set
			{
				TElXMLDescriptorMap _ = this;
				_.SetCompatibilityMode(value);
			}
		}
		
		public bool ReverseOrder
		{
			get { return FReverseOrder;}
			set { FReverseOrder = value;}
		}
		
		public String Separator
		{
			get { return FSeparator;}
			set { FSeparator = value;}
		}
		
		/// <summary>
		/// Counts OID–descriptor pairs; the order list is not included.
		/// </summary>
		public int Count
		{
			get
			{
				TElXMLDescriptorMap _ = this;
				return _.GetCount();
			}
		}
		/// <summary>
		/// Indexes the OID list by position and throws EElXMLError when out of range.
		/// </summary>
		[IndexerName("OID")]
		
		public byte[] this[int Index]
		{
			get
			{
				TElXMLDescriptorMap _ = this;
				return _.GetOID(Index);
			}
		}
		
		/// <summary>
		/// Method form of descriptor access by position, with the same bounds check.
		/// </summary>
		public String get_Descriptor(int Index)
		{
			TElXMLDescriptorMap _ = this;
			return _.GetDescriptor(Index);
		}
	}

#pragma warning restore 1591
}
