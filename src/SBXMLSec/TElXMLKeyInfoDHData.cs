/*
 * Reads and writes a Diffie-Hellman key value as a ds:KeyValue element that wraps a DHKeyValue
 * element, whose children P, Q, Generator, Public, Seed and PgenCounter carry base64 text.
 * LoadFromXML clears the six byte-array fields and then fills them from the matching child
 * elements. SaveToXML turns the same fields back into a new element tree, either directly or
 * through a formatter. The fields are the state shared by both methods and by the read-only
 * properties. The nested MetaClass lets callers create instances and get the concrete type without
 * naming the class.
 */
using System;
using System.Runtime.InteropServices;

using SBCryptoProv;
using SBXMLDefs;
using SBXMLCore;

namespace SBXMLSec
{
	/// <summary>
	/// Represenats the Diffie-Hellman key material from XML signature key information.  
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLKeyInfoDHData : TElXMLKeyInfoAsymmetricData
	{
		/// <summary>
		/// Parameter and key values are held as raw bytes decoded from base64. An empty array means
		/// the matching element was absent.
		/// </summary>
		protected internal byte[] FP;
		
		protected internal byte[] FQ;
		
		protected internal byte[] FGenerator;
		
		protected internal byte[] FPublicKey;
		
		protected internal byte[] FSeed;
		
		protected internal byte[] FPgenCounter;

		/// <summary>
		/// Parses a KeyValue element into the six fields. Any structural problem raises
		/// EElXMLError, and only Public is required.
		/// </summary>
		protected internal override void  LoadFromXML(TElXMLDOMNode Element)
		{
			// Every field is cleared first, so an element missing from this input reads back as
			// empty instead of keeping a value from an earlier load.
			SBUtils.__Global.SetLength(ref FP, 0);
			SBUtils.__Global.SetLength(ref FQ, 0);
			SBUtils.__Global.SetLength(ref FGenerator, 0);
			SBUtils.__Global.SetLength(ref FPublicKey, 0);
			SBUtils.__Global.SetLength(ref FSeed, 0);
			SBUtils.__Global.SetLength(ref FPgenCounter, 0);
			
			TElXMLDOMElement e;

			if (Element == null)
				throw new EElXMLError("No XML element available.");

			// The node must be a KeyValue element. It is accepted when its namespace is the XML
			// signature namespace or, failing that, when its prefix is ds.
			if ((!(Element is TElXMLDOMElement) || (Element.LocalName != "KeyValue")) || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") && ((Element.Prefix != "ds"))))
				throw new EElXMLError("Invalid XML element.");
			
			e = __Global.FindChildElementEnc(Element as TElXMLDOMElement, "DHKeyValue");
			if (e == null)
				throw new EElXMLError(string.Format("XML element '{0}' not found." , new System.Object[]{"DHKeyValue"}));
			
			TElXMLDOMNode c = (TElXMLDOMNode) (e.FirstChild);
			while (c != null)
			{
				// Node type 1 is an element in DOM numbering. Children are accepted by the
				// encryption namespace or by the xenc prefix, and each is decoded before its name
				// is checked, so a repeated name overwrites the earlier value. Text (3) and
				// comment (8) nodes are skipped, and any other node kind throws.
				if ((c.NodeType == 1) && ((c.NamespaceURI == "http://www.w3.org/2001/04/xmlenc#") || (c.Prefix == "xenc")))
				{
					byte[] value = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(c as TElXMLDOMElement));
					if (c.LocalName == "P")
						FP = value;
					else if (c.LocalName == "Q")
						FQ = value;
					else if (c.LocalName == "Generator")
						FGenerator = value;
					else if (c.LocalName == "Public")
						FPublicKey = value;
					else if (c.LocalName == "Seed")
						FSeed = value;
					else if (c.LocalName == "PgenCounter")
						FPgenCounter = value;
					else
						throw new EElXMLError("Invalid XML element.");
				}
				else if ((c.NodeType != 3) && (c.NodeType != 8))
					throw new EElXMLError("Invalid XML element.");
				c = (TElXMLDOMNode) c.NextSibling;
			}
			
			// Public is the only mandatory child. A DHKeyValue without it, or with empty text in
			// it, is rejected only after all of its children have been read.
			if (((FPublicKey == null) ? 0 : ((System.Array) FPublicKey).Length) <= 0)
				throw new EElXMLError("Invalid XML element.");
		}
		
		/// <summary>
		/// Builds a new KeyValue/DHKeyValue tree from Document and returns the outer KeyValue node
		/// for the caller to place.
		/// </summary>
		protected internal override TElXMLDOMNode SaveToXML(TElXMLDOMDocument Document, [DefaultParameterValue(null)] TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement e;
			
			if (Document == null)
				throw new EElXMLError("No XML document available.");
			// All six values are encoded up front. A value whose text comes out empty produces no
			// element below; for example, an unset Seed leaves out the Seed element.
			string pText = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(((byte[]) FP)));
			string qText = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(((byte[]) FQ)));
			string generatorText = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(((byte[]) FGenerator)));
			string publicKeyText = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(((byte[]) FPublicKey)));
			string seedText = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(((byte[]) FSeed)));
			string pgenCounterText = SBXMLUtils.__Global.ConvertToBase64String(__Global.ToCryptoBinary(((byte[]) FPgenCounter)));
			
			TElXMLDOMNode keyValue = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "KeyValue");
			TElXMLDOMElement dhKeyValue = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "DHKeyValue");
			
			// With a formatter, KeyValue is pushed before the children are added and popped before
			// DHKeyValue is appended to it, so the formatter follows the same nesting as the tree.
			if (Formatter != null)
				Formatter.Push(keyValue as TElXMLDOMElement);
			
			// Children are written in the fixed order P, Q, Generator, Public, Seed, PgenCounter.
			// Without a formatter, the text is added to each element before the element is
			// appended.
			if ((pText == null ? 0 : pText.Length) > 0)
			{
				e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "P");
				if (Formatter != null)
					Formatter.AppendElementWithText(dhKeyValue, e, pText, 1);
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(pText, e);
					dhKeyValue.AppendChild(e);
				}
			}
			
			if ((qText == null ? 0 : qText.Length) > 0)
			{
				e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "Q");
				if (Formatter != null)
					Formatter.AppendElementWithText(dhKeyValue, e, qText, 1);
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(qText, e);
					dhKeyValue.AppendChild(e);
				}
			}
			
			if ((generatorText == null ? 0 : generatorText.Length) > 0)
			{
				e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "Generator");
				if (Formatter != null)
					Formatter.AppendElementWithText(dhKeyValue, e, generatorText, 1);
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(generatorText, e);
					dhKeyValue.AppendChild(e);
				}
			}
			
			if ((publicKeyText == null ? 0 : publicKeyText.Length) > 0)
			{
				e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "Public");
				if (Formatter != null)
					Formatter.AppendElementWithText(dhKeyValue, e, publicKeyText, 1);
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(publicKeyText, e);
					dhKeyValue.AppendChild(e);
				}
			}
			
			if ((seedText == null ? 0 : seedText.Length) > 0)
			{
				e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "Seed");
				if (Formatter != null)
					Formatter.AppendElementWithText(dhKeyValue, e, seedText, 1);
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(seedText, e);
					dhKeyValue.AppendChild(e);
				}
			}
			
			if ((pgenCounterText == null ? 0 : pgenCounterText.Length) > 0)
			{
				e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "PgenCounter");
				if (Formatter != null)
					Formatter.AppendElementWithText(dhKeyValue, e, pgenCounterText, 1);
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(pgenCounterText, e);
					dhKeyValue.AppendChild(e);
				}
			}
			
			// The pop has to come first so that DHKeyValue is appended at the KeyValue level that
			// was pushed before the children.
			if (Formatter != null)
			{
				Formatter.Pop();
				Formatter.AppendElement(keyValue as TElXMLDOMElement, dhKeyValue);
			}
			else
				keyValue.AppendChild(dhKeyValue);
			return keyValue;
		}
		
		public TElXMLKeyInfoDHData(bool OwnResources):base(OwnResources)
		{
			
		}
		
		public TElXMLKeyInfoDHData(bool AOwnResources, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov):base(AOwnResources, Manager, Prov)
		{
			
		}
		
		/// <summary>
		/// Only marks the object disposed, and repeated calls do nothing more.
		/// </summary>
		public override void  Dispose()
		{
			if (!FDisposed)
			{
				FDisposed = true;
			}
		}
		
		/// <summary>
		/// A single shared instance reports the concrete type and creates objects through the
		/// matching constructor overload.
		/// </summary>
		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass:TElXMLKeyInfoAsymmetricData.MetaClass
		{
			public static TElXMLKeyInfoDHData.MetaClass Instance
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
					return typeof(TElXMLKeyInfoDHData);
				}
				
			}
			
			public override System.Object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov)
			{
				return new TElXMLKeyInfoDHData(AOwnResources, Manager, Prov);
			}
			
			public override System.Object @new(bool OwnResources)
			{
				return new TElXMLKeyInfoDHData(OwnResources);
			}
		}
		
		public override TElXMLKeyInfoData.MetaClass GetMetaClass()
		{
			return TElXMLKeyInfoDHData.MetaClass.instance;
		}
		
		/// <summary>
		/// Each getter returns the stored array itself, not a copy, so changing its bytes changes
		/// what SaveToXML writes.
		/// </summary>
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
		
		public byte[] Generator
		{
			get
			{
				return FGenerator;
			}
			
		}
		
		public byte[] PublicKey
		{
			get
			{
				return FPublicKey;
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
	}
}
