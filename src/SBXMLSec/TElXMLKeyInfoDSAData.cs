/*
 * Reads and writes a DSA public key in the XML-signature KeyValue/DSAKeyValue form and keeps it
 * alongside a TElDSAKeyMaterial object. LoadFromXML decodes the base64 children P, Q, G, Y, J,
 * Seed and PgenCounter into byte-array fields. When P, Q, G and Y are all present, it also imports
 * them into the key material. SaveToXML works only from the byte-array fields, so after the key
 * material changes, Update must copy its parameters back before saving. The key material is
 * created in the constructor and released in Dispose.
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
	public class TElXMLKeyInfoDSAData : TElXMLKeyInfoAsymmetricData
	{
		/// <summary>
		/// Created by each constructor, with the manager and provider when they are given.
		/// LoadFromXML imports into it, Update reads from it and Dispose frees it.
		/// </summary>
		protected internal TElDSAKeyMaterial FDSAKeyMaterial;
		
		/// <summary>
		/// The seven arrays hold the decoded parameter bytes. The properties below return these
		/// arrays themselves, so changing their contents changes what SaveToXML writes.
		/// </summary>
		protected internal byte[] FSeed;
		
		protected internal byte[] FPgenCounter;
		
		protected internal byte[] FG;
		
		protected internal byte[] FY;
		
		protected internal byte[] FP;
		
		protected internal byte[] FQ;
		
		protected internal byte[] FJ;


        public TElXMLKeyInfoDSAData(bool OwnResources) : base(OwnResources)
		{
			FDSAKeyMaterial = new TElDSAKeyMaterial();
		}
		
		public TElXMLKeyInfoDSAData(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov)
		{
			FDSAKeyMaterial = new TElDSAKeyMaterial(Manager, Prov);
		}

		
		
		protected internal override void LoadFromXML(TElXMLDOMNode Element)
		{
			// Clearing every parameter first means no value from an earlier load or Update
			// survives into this one when the new XML omits it.
			SBUtils.__Global.SetLength(ref FP, 0);
			SBUtils.__Global.SetLength(ref FQ, 0);
			SBUtils.__Global.SetLength(ref FG, 0);
			SBUtils.__Global.SetLength(ref FY, 0);
			SBUtils.__Global.SetLength(ref FJ, 0);
			SBUtils.__Global.SetLength(ref FSeed, 0);
			SBUtils.__Global.SetLength(ref FPgenCounter, 0);

            if (Element == null)
			{
				throw new EElXMLError("No XML element available.");
			}

            // The element must be KeyValue and either be in the XML-signature namespace or carry
            // the ds prefix; a ds prefix alone is accepted even when the namespace differs.
            if (!(Element is TElXMLDOMElement) || Element.LocalName != "KeyValue" || (Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#" && Element.Prefix != "ds"))
			{
				throw new EElXMLError("Invalid XML element.");
			}
			
			TElXMLDOMElement root = __Global.FindChildElementSig((Element as TElXMLDOMElement), "DSAKeyValue");
            if (root == null)
			{
				throw new EElXMLError(String.Format("XML element '{0}' not found.", "DSAKeyValue"));
			}

			TElXMLDOMNode Child = root.FirstChild;
			while (Child != null)
			{
				// Node type 1 is an element, and only elements in the signature namespace or with
				// the ds prefix count as parameters. A repeated name overwrites the earlier value,
				// and an unknown name is rejected.
				if (Child.NodeType == 1 && (Child.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#" || Child.Prefix == "ds"))
				{
					byte[] strbuf = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement((Child as TElXMLDOMElement)));
					if (Child.LocalName == "P")
					{
						FP = strbuf;
					}
					else if (Child.LocalName == "Q")
					{
						FQ = strbuf;
					}
					else if (Child.LocalName == "G")
					{
						FG = strbuf;
					}
					else if (Child.LocalName == "Y")
					{
						FY = strbuf;
					}
					else if (Child.LocalName == "J")
					{
						FJ = strbuf;
					}
					else if (Child.LocalName == "Seed")
					{
						FSeed = strbuf;
					}
					else if (Child.LocalName == "PgenCounter")
					{
						FPgenCounter = strbuf;
					}
					else
					{
						throw new EElXMLError("Invalid XML element.");
					}
				}
				else
				{
					// Text (3) and comment (8) nodes, such as whitespace between children, are
					// skipped. Any other node is an error, including an element outside the
					// signature namespace.
					if (Child.NodeType != 3 && Child.NodeType != 8)
					{
						throw new EElXMLError("Invalid XML element.");
					}
				}

                Child = Child.NextSibling;
			}

			// Y is the one parameter that must be present; a missing or empty Y fails the load.
			if (FY == null || FY.Length <= 0)
			{
				throw new EElXMLError("Invalid XML element.");
			}

			// Without all of P, Q and G the method returns without error. For example, with a lone
			// Y the Y field stays set, but nothing is imported and the key material is left as it
			// was.
			if (FP == null || FP.Length <= 0 || FQ == null || FQ.Length <= 0 || FG == null || FG.Length <= 0)
			{
				return;
			}

            FDSAKeyMaterial.ImportPublicKey(FP, 0, FP.Length, FQ, 0, FQ.Length, FG, 0, FG.Length, FY, 0, FY.Length); 
        }

		protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, [DefaultParameterValue(null)] TElXMLCustomFormatter Formatter)
		{
			string StrP;
			string StrQ;
			string StrG;
			string StrY;
			string StrJ;
			string StrSeed;
			string StrPGCounter;
			TElXMLDOMNode Result;
			TElXMLDOMElement XMLValue;
			TElXMLDOMElement Element;


            if (Document == null)
			{
				throw new EElXMLError("No XML document available.");
			}

            // Each parameter is turned into base64 text here. Below, an element is written only
            // for a parameter whose text is non-null and non-empty.
            StrP = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FP));
            StrQ = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FQ));
            StrG = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FG));
            StrY = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FY));
            StrJ = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FJ));
            StrSeed = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FSeed));
            StrPGCounter = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(FPgenCounter));

            Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyValue");
			
			XMLValue = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DSAKeyValue");

			// With a formatter, KeyValue is pushed while the children are added, then popped
			// before DSAKeyValue is appended to it. Without a formatter, plain AppendChild calls
			// build the same tree.
			if (Formatter != null)
			{
				Formatter.Push((Result as TElXMLDOMElement));
			}

            // Children are written in the order P, Q, G, Y, J, Seed, PgenCounter.
            if (!(StrP == null) && StrP.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "P");
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(XMLValue, Element, StrP, 1);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(StrP, Element);
					XMLValue.AppendChild(Element);
				}
			}
			

            if (!(StrQ == null) && StrQ.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Q");
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(XMLValue, Element, StrQ, 1);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(StrQ, Element);
					XMLValue.AppendChild(Element);
				}
			}
			

            if (!(StrG == null) && StrG.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "G");

				if (Formatter != null)
				{
					Formatter.AppendElementWithText(XMLValue, Element, StrG, 1);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(StrG, Element);
					XMLValue.AppendChild(Element);
				}
			}
			

            if (!(StrY == null) && StrY.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Y");

				if (Formatter != null)
				{
					Formatter.AppendElementWithText(XMLValue, Element, StrY, 1);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(StrY, Element);
					XMLValue.AppendChild(Element);
				}
			}
			

            if (!(StrJ == null) && StrJ.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "J");
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(XMLValue, Element, StrJ, 1);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(StrJ, Element);
					XMLValue.AppendChild(Element);
				}
			}

            if (!(StrSeed == null) && StrSeed.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "Seed");
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(XMLValue, Element, StrSeed, 1);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(StrSeed, Element);
					XMLValue.AppendChild(Element);
				}
			}
			
			
            if (!(StrPGCounter == null) && StrPGCounter.Length > 0)
			{
				Element = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "PgenCounter");
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(XMLValue, Element, StrPGCounter, 1);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(StrPGCounter, Element);
					XMLValue.AppendChild(Element);
				}
			}

            if (Formatter != null)
			{
				Formatter.Pop();
				Formatter.AppendElement((Result as TElXMLDOMElement), XMLValue);
			}
			else
			{
				Result.AppendChild(XMLValue);
			}

            // The KeyValue element is created by Document but not attached to it here; the caller
            // inserts it.
            return Result;
		}
		
		public override void Dispose()
		{
            // FDisposed stops a second Dispose call from freeing the key material again.
            if (!FDisposed)
            {
                FDisposed = true;
                // C# ref arguments must match the parameter type exactly, so the field goes
                // through an object local for FreeAndNil and is written back afterwards.
                object tmpDSAKeyMaterial = FDSAKeyMaterial;
                SBUtils.__Global.FreeAndNil(ref tmpDSAKeyMaterial);
                FDSAKeyMaterial = tmpDSAKeyMaterial as TElDSAKeyMaterial;
            }
		}



		
		
		/// <summary>
		/// Refreshes P, Q, G and Y from the key material for a later SaveToXML. J, Seed and
		/// PgenCounter are not taken from the key material, so they are cleared. This keeps values
		/// from an earlier LoadFromXML from being saved next to a different key.
		/// </summary>
		public void Update()
		{
            SBUtils.__Global.SetLength(ref FJ, 0);
            SBUtils.__Global.SetLength(ref FSeed, 0);
            SBUtils.__Global.SetLength(ref FPgenCounter, 0);
            try
			{
                FP = SBUtils.__Global.Copy(FDSAKeyMaterial.P);
                FQ = SBUtils.__Global.Copy(FDSAKeyMaterial.Q);
                FG = SBUtils.__Global.Copy(FDSAKeyMaterial.G);
                FY = SBUtils.__Global.Copy(FDSAKeyMaterial.Y);
			}
			catch
			{
                // If any copy throws, all four parameters are cleared before rethrowing, so old
                // and new values are never left mixed.
                SBUtils.__Global.SetLength(ref FP, 0);
                SBUtils.__Global.SetLength(ref FQ, 0);
                SBUtils.__Global.SetLength(ref FG, 0);
                SBUtils.__Global.SetLength(ref FY, 0);
				throw;
			}
		}






		/// <summary>
		/// Returns the DSA metaclass, so factory code recreates this type rather than a base type.
		/// </summary>
		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoDSAData.MetaClass.instance;
		}
		
		public TElDSAKeyMaterial DSAKeyMaterial
		{
			get
			{
				return FDSAKeyMaterial;
			}
			
		}
		
		public byte[] P
		{
			get
			{
				return FP;
			}
			
		}
		
		public byte[] Q
		{
			get
			{
				return FQ;
			}
			
		}
		public byte[] G
		{
			get
			{
				return FG;
			}
			
		}
		public byte[] Y
		{
			get
			{
				return FY;
			}
			
		}
		public byte[] J
		{
			get
			{
				return FJ;
			}
			
		}
		public byte[] Seed
		{
			get
			{
				return FSeed;
			}
			
		}
		public byte[] PgenCounter
		{
			get
			{
				return FPgenCounter;
			}
			
		}
		
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public new class MetaClass : TElXMLKeyInfoAsymmetricData.MetaClass
		{
			public static new MetaClass Instance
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
					return typeof(TElXMLKeyInfoDSAData);
				}
				
			}
			
			
			protected internal MetaClass()
			{
			}
			public override System.Object @new(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoDSAData(AOwnResources, Manager, Prov);
			}

			public override System.Object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoDSAData(OwnResources);
			}
		}
	}
}
