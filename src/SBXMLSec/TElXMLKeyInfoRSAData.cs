/*
 * Reads and writes an RSA public key in the XML-signature KeyValue/RSAKeyValue form and mirrors it
 * in a TElRSAKeyMaterial object. LoadFromXML decodes the base64 Modulus and Exponent into
 * byte-array fields, DER-encodes them as a public key and loads that into the key material.
 * SaveToXML writes only from the byte-array fields. So after a key is changed through
 * RSAKeyMaterial, Update must copy its modulus and exponent back before saving.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using SBX509;
using SBConstants;
using SBUtils;
using SBRSA;
using SBASN1;
using SBPublicKeyCrypto;
using SBCryptoProv;
using SBXMLDefs;
using SBXMLCore;
using SBXMLUtils;

namespace SBXMLSec
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLKeyInfoRSAData : TElXMLKeyInfoAsymmetricData
	{
		
		/// <summary>
		/// Created by each constructor and freed in Dispose. LoadFromXML loads into it and Update
		/// reads from it.
		/// </summary>
		protected internal TElRSAKeyMaterial FRSAKeyMaterial;
		
		protected internal byte[] FExponent;
		
		protected internal byte[] FModulus;
		
		
		public TElXMLKeyInfoRSAData(bool OwnResources) : base(OwnResources)
		{
			FRSAKeyMaterial = new TElRSAKeyMaterial();
		}
		
		public TElXMLKeyInfoRSAData(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
			FRSAKeyMaterial = new TElRSAKeyMaterial(Manager, Prov);
		}
		
		
		
		
		protected internal override void LoadFromXML(TElXMLDOMNode Element)
		{
			// Clearing both fields first keeps a previous key from surviving a load whose XML
			// lacks one of them.
			SBUtils.__Global.SetLength(ref FModulus, 0);
			SBUtils.__Global.SetLength(ref FExponent, 0);
			if (Element == null)
			{
				throw new EElXMLError("No XML element available.");
			}

            // Accepts KeyValue in the signature namespace or with the ds prefix.
            if (!(Element is TElXMLDOMElement) || Element.LocalName != "KeyValue" || (Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds"))
			{
				throw new EElXMLError("Invalid XML element.");
			}

            TElXMLDOMElement root = __Global.FindChildElementSig((Element as TElXMLDOMElement), "RSAKeyValue");
			if (root == null)
			{
				throw new EElXMLError(String.Format("XML element '{0}' not found.", "RSAKeyValue"));
			}
			
			
			TElXMLDOMNode Child = root.FirstChild;
			while (Child != null)
			{
				// Only Modulus and Exponent elements are allowed, and a repeated one overwrites
				// the earlier value. Text (3) and comment (8) nodes are skipped, and any other
				// node is an error.
				if (Child.NodeType == 1 && (Child.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#" || Child.Prefix == "ds"))
				{
					if (Child.LocalName == "Modulus")
					{
						FModulus = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement((Child as TElXMLDOMElement)));
					}
					else
					{
						if (Child.LocalName == "Exponent")
						{
							FExponent = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement((Child as TElXMLDOMElement)));
						}
						else
						{
                            throw new EElXMLError("Invalid XML element.");
						}
					}
				}
				else
				{
					if (Child.NodeType != 3 && Child.NodeType != 8)
					{
						throw new EElXMLError("Invalid XML element.");
					}
				}
				
				Child = Child.NextSibling;
			}
			
			// Unlike the DSA form, both values are required here.
			if (FModulus == null || FModulus.Length <= 0 || FExponent == null || FExponent.Length <= 0)
			{
				throw new EElXMLError("Invalid XML element.");
			}

            // EncodePublicKey is called twice. The first call, with DerPub still null and its
            // result ignored, only sets PubLen to the size needed. The buffer is then sized to
            // PubLen and the second call fills it; if that call fails, the pair could not be
            // encoded.
            int PubLen = 0; 
			byte[] DerPub = null;
            SBRSA.__Global.EncodePublicKey(FModulus, FExponent, SBConstants.__Global.SB_OID_RSAENCRYPTION, ref DerPub, ref PubLen, false); 
			SBUtils.__Global.SetLength(ref DerPub, PubLen);
			
            if (!SBRSA.__Global.EncodePublicKey(FModulus, FExponent, SBConstants.__Global.SB_OID_RSAENCRYPTION, ref DerPub, ref PubLen, false))
			{
				throw new EElPublicKeyCryptoError("Invalid public key.");
			}
			
			// The key material is told the data is DER rather than PEM before it loads the PubLen
			// bytes just encoded.
			FRSAKeyMaterial.PEMEncode = false; 
			FRSAKeyMaterial.LoadPublic(DerPub, 0, PubLen);
		}
		
		protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, [DefaultParameterValue(null)] TElXMLCustomFormatter Formatter)
		{
			string B64Mod;
			string B64Exp;
			TElXMLDOMElement XMLRSAKeyValue;
			TElXMLDOMElement Element;
			TElXMLDOMNode result;


			if (Document == null)
			{
				throw new EElXMLError("No XML document available.");
			}

            // Unlike the DSA writer, Modulus and Exponent elements are always written, in that
            // order, even when a field is empty.
            B64Mod = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FModulus));
            B64Exp = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FExponent));

            result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyValue");

            XMLRSAKeyValue = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "RSAKeyValue");

			// With a formatter, KeyValue is pushed while the children are added, then popped
			// before RSAKeyValue is appended to it. Without a formatter, plain AppendChild builds
			// the same tree.
			if (Formatter != null)
			{
				Formatter.Push((result as TElXMLDOMElement));
			}
			
            Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Modulus");
			
			if (Formatter != null)
			{
				Formatter.AppendElementWithText(XMLRSAKeyValue, Element, B64Mod, 1);
			}
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement(B64Mod, Element);
				XMLRSAKeyValue.AppendChild(Element);
			}
			
			Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Exponent");
			
			if (Formatter != null)
			{
				Formatter.AppendElementWithText(XMLRSAKeyValue, Element, B64Exp, 1);
			}
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement(B64Exp, Element);
				XMLRSAKeyValue.AppendChild(Element);
			}

            if (Formatter != null)
			{
				Formatter.Pop();
				Formatter.AppendElement((result as TElXMLDOMElement), XMLRSAKeyValue);
			}
			else
			{
				result.AppendChild(XMLRSAKeyValue);
			}
			
			return result;
		}
		public override void Dispose()
		{
            if (!FDisposed)
            {
                FDisposed = true;
                // Goes through an object local because FreeAndNil takes its argument by ref as
                // object.
                object tmpFRSAKeyMaterial = FRSAKeyMaterial;
                SBUtils.__Global.FreeAndNil(ref tmpFRSAKeyMaterial);
                FRSAKeyMaterial = tmpFRSAKeyMaterial as TElRSAKeyMaterial;
            }
		}
		
		/// <summary>
		/// Copies the modulus and exponent from the key material into the fields SaveToXML uses. If
		/// either copy fails, both are cleared and the exception is rethrown, so a new modulus is
		/// never paired with an old exponent.
		/// </summary>
		public void Update()
		{
            try
			{
                FModulus = SBUtils.__Global.Copy(FRSAKeyMaterial.PublicModulus);
                FExponent = SBUtils.__Global.Copy(FRSAKeyMaterial.PublicExponent);
			}
			catch
			{
                SBUtils.__Global.SetLength(ref FModulus, 0);
                SBUtils.__Global.SetLength(ref FExponent, 0);
				throw;
			}
		}



		/// <summary>
		/// Returns the RSA metaclass, so factory code recreates this type.
		/// </summary>
		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoRSAData.MetaClass.instance;
		}
		
		public TElRSAKeyMaterial RSAKeyMaterial
		{
			get
			{
				return FRSAKeyMaterial;
			}
			
		}
		
		public byte[] Exponent
		{
			get
			{
				return FExponent;
			}
			
		}
		
		public byte[] Modulus
		{
			get
			{
				return FModulus;
			}
			
		}
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass : TElXMLKeyInfoAsymmetricData.MetaClass
		{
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
					return typeof(TElXMLKeyInfoRSAData);
				}
				
			}
			
			
			protected internal MetaClass()
			{
			}
            public override System.Object @new(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoRSAData(AOwnResources, Manager, Prov);
			}

            public override System.Object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoRSAData(OwnResources);
			}
		}
	}
}
