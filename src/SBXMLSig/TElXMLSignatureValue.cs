/*
 * Holds a SignatureValue element: an optional Id and the signature bytes. The bytes are kept
 * decoded in FValue and written as base64 text. Loading clears, checks the element, reads the Id
 * and decodes the element text. Saving writes the Id only when it is set, and text only when there
 * are bytes.
 */
namespace SBXMLSig
{
    using System;
	using System.Runtime.InteropServices;

	using SBUtils;
	using SBXMLDefs;
	using SBXMLUtils;
	using SBXMLCore;
	using SBXMLSec;

    [ ComVisible( true ), StructLayout( LayoutKind.Auto, CharSet=CharSet.Auto ) ] 
	public class TElXMLSignatureValue : TElXMLCustomElement
	{

		protected internal string FID;
		protected internal byte [] FValue;

		public override void Clear()
		{
			base.Clear();
			FID = "";
			// Leaves FValue with zero length instead of keeping the old bytes.
			SBUtils.__Global.SetLength(ref FValue, 0);
		}
		public bool IsEmpty()
		{
			// A null array and a zero-length array both count as empty.
			return String.IsNullOrEmpty(FID) && ((FValue == null) || (FValue.Length == 0));
		}
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			Clear();
			if (Element == null)
				throw new EElXMLSecurityError("No XML element available.");
			if ((Element.LocalName != "SignatureValue") || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") && (Element.Prefix != "ds")))
				throw new EElXMLSecurityError("Invalid XML element.");
			FXMLElement = Element;
			FID = Element["Id"];

			// The text comes through GetStrictTextFromXMLElement and is then base64-decoded; how
			// malformed text is handled depends on those helpers.
			FValue = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Element));
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement root = null;
			String value = "";

			if (Document == null)
				throw new EElXMLSecurityError("No XML document available.");
			root = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "SignatureValue");
			FXMLElement = root;

			if (!String.IsNullOrEmpty(FID))
				root["Id"] = FID;
			// With no bytes the element is written without any text child.
			if ((FValue != null) && (FValue.Length > 0))
			{
				value = SBXMLUtils.__Global.ConvertToBase64String(FValue);
				if (Formatter != null)
					Formatter.AppendText(root, value, 1);
				else
					SBXMLUtils.__Global.AddTextToXMLElement(value, root);
			}

			return root;
		}

		public TElXMLSignatureValue()
		{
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
		public byte [] Value
		{
	        get
            {
				return FValue;
			}

	        set
            {
				FValue = value;
			}
		}
    }
}
