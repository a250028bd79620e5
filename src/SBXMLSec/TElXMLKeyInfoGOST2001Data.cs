/*
 * Carries a GOST-2001 public key between a TElGOST2001KeyMaterial object and an XML KeyValue
 * element that holds a cpxmlsec GOSTKeyValue. LoadFromXML reads the base64 public key and the
 * optional parameter-set strings, then pushes them into the key material. Update works the other
 * way: it copies the key material's Q and any non-default parameter sets into the fields.
 * SaveToXML writes only those fields, so after the key material changes, Update must run before
 * SaveToXML for the output to match. The object creates its key material in the constructors and
 * frees it in Dispose.
 */
using System;
using System.Runtime.InteropServices;

using SBCryptoProv;
using SBPublicKeyCrypto;
using SBXMLDefs;
using SBXMLCore;

namespace SBXMLSec
{
	/// <summary>
	/// Represents the XML signature key information element containing GOST-2001 key material.  
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLKeyInfoGOST2001Data : TElXMLKeyInfoAsymmetricData
	{
		/// <summary>
		/// Created by the constructors and freed in Dispose. LoadFromXML loads into it and Update
		/// reads from it.
		/// </summary>
		protected internal TElGOST2001KeyMaterial FGOST2001KeyMaterial;
	
		protected internal byte[] FPublicKey;
	
		/// <summary>
		/// Parameter-set identifiers are kept as text. LoadFromXML stores them as read, Update
		/// writes them with a urn:oid: prefix, and an empty string means the parameter is omitted.
		/// </summary>
		protected internal string FPublicKeyParamSet;
	
		protected internal string FDigestParamSet;
	
		protected internal string FEncryptionParamSet;
		
		protected internal override void  LoadFromXML(TElXMLDOMNode Element)
		{
			// These are reset before parsing, so parameters absent from this input are empty
			// afterwards rather than left over from a previous load or Update.
			SBUtils.__Global.SetLength(ref FPublicKey, 0);
			FPublicKeyParamSet = "";
			FDigestParamSet = "";
			FEncryptionParamSet = "";

			if (Element == null)
				throw new EElXMLError("No XML element available.");

			// The node must be a KeyValue element in the signature namespace, or one carrying the
			// ds prefix.
			if ((!(Element is TElXMLDOMElement) || (Element.LocalName != "KeyValue")) || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") && ((Element.Prefix != "ds") ) ))
				throw new EElXMLError("Invalid XML element.");
			
			// GOSTKeyValue is looked up by both namespace and prefix, whereas the children below
			// are matched by namespace alone.
			TElXMLDOMElement e = SBXMLUtils.__Global.FindChildElement(Element as TElXMLDOMElement, "GOSTKeyValue", "urn:ietf:params:xml:ns:cpxmlsec", "cpxmlsec");
			if (e == null)
				throw new EElXMLError(string.Format("XML element '{0}' not found." , new System.Object[]{"GOSTKeyValue"}));
			
			TElXMLDOMNode node = (TElXMLDOMNode) (e.FirstChild);
			while (node != null)
			{
				// Direct children must be elements in the cpxmlsec namespace. Text (3) and comment
				// (8) nodes are skipped, and any other node, including an element with an unknown
				// name, throws.
				if ((node.NodeType == 1) && (node.NamespaceURI == "urn:ietf:params:xml:ns:cpxmlsec"))
				{
					if (node.LocalName == "PublicKey")
						FPublicKey = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(node as TElXMLDOMElement));
					else if (node.LocalName == "PublicKeyParameters")
					{
						// PublicKeyParameters is walked with the same rules. Each of its three
						// known children is stored as raw text, and a repeated one replaces the
						// previous value.
						TElXMLDOMNode c = (TElXMLDOMNode) (node.FirstChild);
						while (c != null)
						{
							if ((c.NodeType == 1) && (c.NamespaceURI == "urn:ietf:params:xml:ns:cpxmlsec"))
							{
								if (c.LocalName == "publicKeyParamSet")
									FPublicKeyParamSet = SBXMLUtils.__Global.GetStrictTextFromXMLElement(c as TElXMLDOMElement);
								else if (c.LocalName == "digestParamSet")
									FDigestParamSet = SBXMLUtils.__Global.GetStrictTextFromXMLElement(c as TElXMLDOMElement);
								else if (c.LocalName == "encryptionParamSet")
									FEncryptionParamSet = SBXMLUtils.__Global.GetStrictTextFromXMLElement(c as TElXMLDOMElement);
								else
									throw new EElXMLError("Invalid XML element.");
							}
							else if ((c.NodeType != 3) && (c.NodeType != 8))
								throw new EElXMLError("Invalid XML element.");
							c = (TElXMLDOMNode) c.NextSibling;
						}
					}
					else
						throw new EElXMLError("Invalid XML element.");
				}
				else if ((node.NodeType != 3) && (node.NodeType != 8))
					throw new EElXMLError("Invalid XML element.");
				node = (TElXMLDOMNode) node.NextSibling;
			}
			
			// A missing or empty PublicKey is rejected. Otherwise the decoded bytes are loaded in
			// full, from offset 0, as the public part of the key material.
			if (((FPublicKey == null) ? 0 : ((System.Array) FPublicKey).Length) <= 0)
				throw new EElXMLError("Invalid XML element.");
			FGOST2001KeyMaterial.LoadPublic(((byte[]) FPublicKey), 0, ((FPublicKey == null) ? 0 : ((System.Array) FPublicKey).Length));
			
			// Only non-empty strings are converted to OIDs and assigned, so a key value without
			// PublicKeyParameters leaves the key material's current parameter sets unchanged.
			if ((FPublicKeyParamSet == null ? 0 : FPublicKeyParamSet.Length) > 0)
				FGOST2001KeyMaterial.ParamSet = __Global.URNStrToOID(FPublicKeyParamSet);
			if ((FDigestParamSet == null ? 0 : FDigestParamSet.Length) > 0)
				FGOST2001KeyMaterial.DigestParamSet = __Global.URNStrToOID(FDigestParamSet);
			if ((FEncryptionParamSet == null ? 0 : FEncryptionParamSet.Length) > 0)
				FGOST2001KeyMaterial.EncryptionParamSet = __Global.URNStrToOID(FEncryptionParamSet);
		}
		
		/// <summary>
		/// Builds KeyValue, then GOSTKeyValue, then PublicKey, plus an optional
		/// PublicKeyParameters, and returns the outer node. The output comes only from the fields,
		/// never from the key material.
		/// </summary>
		protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, [DefaultParameterValue(null)] TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
				throw new EElXMLError("No XML document available.");
			
			TElXMLDOMNode node = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyValue");
			TElXMLDOMElement e = Document.CreateElementNS("urn:ietf:params:xml:ns:cpxmlsec", "cpxmlsec:GOSTKeyValue");
			if (Formatter != null)
				Formatter.Push(node as TElXMLDOMElement);
			
			// PublicKey is always written, even when FPublicKey is empty.
			TElXMLDOMElement child = Document.CreateElementNS("urn:ietf:params:xml:ns:cpxmlsec", "cpxmlsec:PublicKey");
			if (Formatter != null)
				Formatter.AppendElementWithText(e, child, SBXMLUtils.__Global.ConvertToBase64String(FPublicKey), 1);
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement(SBXMLUtils.__Global.ConvertToBase64String(FPublicKey), child);
				e.AppendChild(child);
			}
			
			// PublicKeyParameters appears only when at least one of the three strings is
			// non-empty. It then holds only the non-empty ones, in the order publicKeyParamSet,
			// digestParamSet, encryptionParamSet.
			if (((( FPublicKeyParamSet == null ? 0 : FPublicKeyParamSet.Length) > 0) || (( FDigestParamSet == null ? 0 : FDigestParamSet.Length) > 0)) || (( FEncryptionParamSet == null ? 0 : FEncryptionParamSet.Length) > 0))
			{
				child = Document.CreateElementNS("urn:ietf:params:xml:ns:cpxmlsec", "cpxmlsec:PublicKeyParameters");
				// This push nests inside the push of KeyValue. The pops below unwind in reverse
				// order, each one before its element is appended to its parent.
				if (Formatter != null)
					Formatter.Push(child);
				
				TElXMLDOMElement param = null;
				if ((FPublicKeyParamSet == null ? 0 : FPublicKeyParamSet.Length) > 0)
				{
					param = Document.CreateElementNS("urn:ietf:params:xml:ns:cpxmlsec", "cpxmlsec:publicKeyParamSet");
					if (Formatter != null)
						Formatter.AppendElementWithText(child, param, FPublicKeyParamSet, 0);
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(FPublicKeyParamSet, param);
						child.AppendChild(param);
					}
				}
				
				if ((FDigestParamSet == null ? 0 : FDigestParamSet.Length) > 0)
				{
					param = Document.CreateElementNS("urn:ietf:params:xml:ns:cpxmlsec", "cpxmlsec:digestParamSet");
					if (Formatter != null)
						Formatter.AppendElementWithText(child, param, FDigestParamSet, 0);
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(FDigestParamSet, param);
						child.AppendChild(param);
					}
				}
				
				if ((FEncryptionParamSet == null ? 0 : FEncryptionParamSet.Length) > 0)
				{
					param = Document.CreateElementNS("urn:ietf:params:xml:ns:cpxmlsec", "cpxmlsec:encryptionParamSet");
					if (Formatter != null)
						Formatter.AppendElementWithText(child, param, FEncryptionParamSet, 0);
					else
					{
						SBXMLUtils.__Global.AddTextToXMLElement(FEncryptionParamSet, param);
						child.AppendChild(param);
					}
				}
				
				if (Formatter != null)
				{
					Formatter.Pop();
					Formatter.AppendElement(e, child);
				}
				else
					e.AppendChild(child);
			}
			
			if (Formatter != null)
			{
				Formatter.Pop();
				Formatter.AppendElement(node as TElXMLDOMElement, e);
			}
			else
				node.AppendChild(e);
			return node;
		}
		
		public TElXMLKeyInfoGOST2001Data(bool OwnResources):base(OwnResources)
		{
			
			// Without a provider manager, the key material is built with its parameterless
			// constructor. The other overload passes Manager and Prov through.
			FGOST2001KeyMaterial = new TElGOST2001KeyMaterial();
		}
		
		public TElXMLKeyInfoGOST2001Data(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov):base(AOwnResources, Manager, Prov)
		{
			
			FGOST2001KeyMaterial = new TElGOST2001KeyMaterial(Manager, Prov);
		}
		
		public override void  Dispose()
		{
			if (!FDisposed)
			{
				FDisposed = true;
				// FreeAndNil takes an object by reference, so the field goes through a temporary
				// of type object and the result is cast back.
				object tempObject;
				tempObject = FGOST2001KeyMaterial;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				FGOST2001KeyMaterial = tempObject as TElGOST2001KeyMaterial;
			}
		}
		
		/// <summary>
		/// Refreshes the XML-facing fields from the key material, starting by copying Q into
		/// FPublicKey. If the three sets equal the defaults SB_OID_EC_GOST_CP_A,
		/// SB_OID_GOST_R3411_1994_PARAM_CP and SB_OID_GOST_28147_1989_PARAM_CP_A, the strings stay
		/// empty and SaveToXML omits PublicKeyParameters. Otherwise the public-key and digest sets
		/// are always written, and the encryption set only when it differs from its default. For
		/// example, a non-default ParamSet with the default encryption set yields two parameter
		/// children.
		/// </summary>
		public void  Update()
		{
			try
			{
				FPublicKey = SBUtils.__Global.Copy(FGOST2001KeyMaterial.Q);
				FPublicKeyParamSet = "";
				FDigestParamSet = "";
				FEncryptionParamSet = "";
				
				if (!(SBUtils.__Global.CompareContent(FGOST2001KeyMaterial.ParamSet, SBConstants.__Global.SB_OID_EC_GOST_CP_A) && SBUtils.__Global.CompareContent(FGOST2001KeyMaterial.DigestParamSet, SBConstants.__Global.SB_OID_GOST_R3411_1994_PARAM_CP) && SBUtils.__Global.CompareContent(FGOST2001KeyMaterial.EncryptionParamSet, SBConstants.__Global.SB_OID_GOST_28147_1989_PARAM_CP_A)))
				{
					FPublicKeyParamSet = "urn:oid:" + SBUtils.__Global.OIDToStr(FGOST2001KeyMaterial.ParamSet);
					FDigestParamSet = "urn:oid:" + SBUtils.__Global.OIDToStr(FGOST2001KeyMaterial.DigestParamSet);
					if (!SBUtils.__Global.CompareContent(FGOST2001KeyMaterial.EncryptionParamSet, SBConstants.__Global.SB_OID_GOST_28147_1989_PARAM_CP_A))
						FEncryptionParamSet = "urn:oid:" + SBUtils.__Global.OIDToStr(FGOST2001KeyMaterial.EncryptionParamSet);
				}
			}
			catch (Exception )
			{
				// On any failure, every field is cleared before the exception is rethrown, so no
				// partial update remains.
				SBUtils.__Global.SetLength(ref FPublicKey, 0);
				FPublicKeyParamSet = "";
				FDigestParamSet = "";
				FEncryptionParamSet = "";
				throw;
			}
		}
		
		/// <summary>
		/// A single shared instance reports the concrete type and creates objects through the
		/// matching constructor overload.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass:TElXMLKeyInfoAsymmetricData.MetaClass
		{
			public static TElXMLKeyInfoGOST2001Data.MetaClass Instance
			{
				get
				{
					return instance;
				}
				
			}
			
			internal static readonly MetaClass instance = new MetaClass();
			
			protected internal MetaClass():base()
			{
			}
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLKeyInfoGOST2001Data);
				}
				
			}
			
			public override System.Object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoGOST2001Data(AOwnResources, Manager, Prov);
			}
			
			public override System.Object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoGOST2001Data(OwnResources);
			}
		}
		
		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoGOST2001Data.MetaClass.instance;
		}
		
		/// <summary>
		/// Returns the owned key material. Changes made through it reach the XML output only after
		/// Update.
		/// </summary>
		public TElGOST2001KeyMaterial GOST2001KeyMaterial
		{
			get
			{
				return FGOST2001KeyMaterial;
			}
			
		}
		
		/// <summary>
		/// Returns the stored array itself, not a copy.
		/// </summary>
		public byte[] PublicKey
		{
			get
			{
				return FPublicKey;
			}
			
		}
		
		public string PublicKeyParamSet
		{
			get
			{
				return FPublicKeyParamSet;
			}
			
		}
		
		public string DigestParamSet
		{
			get
			{
				return FDigestParamSet;
			}
			
		}
		
		public string EncryptionParamSet
		{
			get
			{
				return FEncryptionParamSet;
			}
			
		}
	}
}
