/*
 * Models the EncryptionMethod element: an Algorithm attribute, an optional integer KeySize,
 * Base64-encoded OAEPparams bytes and a DigestMethod child in the XML Signature namespace.
 * LoadFromXML clears every field, validates the element and sets each child-backed field only when
 * that child is present, so a missing child leaves the cleared value (empty string, 0 or empty
 * array). SaveToXML writes the attribute and then KeySize, OAEPparams and DigestMethod in that
 * order, each only when set, passing children through the formatter when one is given.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBXMLUtils;

namespace SBXMLEnc
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLEncryptionMethodType : TElXMLCustomElement
	{
		protected internal string FAlgorithm;
		/// <summary>
		/// Zero or negative means unset, both in IsEmpty and when saving, so a KeySize of 0
		/// produces no child element.
		/// </summary>
		protected internal int FKeySize;
		protected internal byte[] FOAEPparams;
		protected internal string FDigestMethod;

		public override void Clear()
		{
			base.Clear();
			FAlgorithm = "";
			FKeySize = 0;
			SBUtils.__Global.SetLength(ref FOAEPparams, 0);
			FDigestMethod = "";
		}

		public bool IsEmpty()
		{
			string tempVar = FAlgorithm;
			// The four checks are chained, so a single set field (for example KeySize 128 alone)
			// makes the method return false.
			bool tempVar2 = ((tempVar == null) ? 0 : tempVar.Length) == 0 && FKeySize <= 0;
			byte[] tempVar3 = FOAEPparams;
			bool tempVar4 = tempVar2 && ((tempVar3 == null) ? 0 : tempVar3.Length) == 0;
			string tempVar5 = FDigestMethod;
			return tempVar4 && ((tempVar5 == null) ? 0 : tempVar5.Length) == 0;
		}
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement e;
			Clear();
			if (Element == null)
			{
				throw new EElXMLEncryptedDataStructureError("No XML element available.");
			}
			// Throws unless the name is EncryptionMethod and either the namespace is xmlenc or the
			// prefix is xenc.
			if (!((Element.LocalName != "EncryptionMethod")) ? (Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#" && Element.Prefix != "xenc") : true)
			{
				throw new EElXMLEncryptedDataStructureError("Invalid XML element.");
			}
			FXMLElement = Element;
			FAlgorithm = Element["Algorithm"];

			//  Handles the KeySize element.
			e = SBXMLSec.__Global.FindChildElementEnc(Element, "KeySize");
			if (e != null)
			{
				// Surrounding whitespace is trimmed before conversion, so text such as " 256 "
				// yields 256.
				FKeySize = SBUtils.__Global.StrToInt(SBUtils.__Global.Trim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(e)));
			}

			//  Handles the OAEPparams element.
			e = SBXMLSec.__Global.FindChildElementEnc(Element, "OAEPparams");
			if (e != null)
			{
				FOAEPparams = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(e));
			}
			//  Handles the DigestMethod element.
			e = SBXMLSec.__Global.FindChildElementSig(Element, "DigestMethod");
			if (e != null)
			{
				// Only the child's Algorithm attribute is kept; any other content of DigestMethod
				// is dropped.
				FDigestMethod = e["Algorithm"];
			}
		}
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLEncryptionMethodType _;

			TElXMLDOMElement e;
			TElXMLDOMElement t;
			string r;

			_ = this;
			//  if no document specified RAISE an exception
			if (Document == null)
			{
				throw new EElXMLEncryptionError("No XML document available.");
			}

			//  Creates the EncryptionMethod element.
			e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "EncryptionMethod");
			FXMLElement = e;

			//  Handles the Algorithm attribute.
			string tempVar = FAlgorithm;
			if (((tempVar == null) ? 0 : tempVar.Length) > 0)
			{
				e["Algorithm"] = FAlgorithm;
			}

			//  Handles the KeySize element.
			if (_.KeySize > 0)
			{
				//  Creates the element.
				t = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "KeySize");
				//  Creates the text of the element.
				r = SBUtils.__Global.IntToStr(FKeySize);
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(e, t, r, 0);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(r, t);
					e.AppendChild(t);
				}
			}

			//  Handles the OAEPparams element.
			byte[] tempVar2 = FOAEPparams;
			if (((tempVar2 == null) ? 0 : tempVar2.Length) > 0)
			{
				//  Creates the element.
				t = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "OAEPparams");
				//  Creates the Base64 text of the element.
				r = SBXMLUtils.__Global.ConvertToBase64String(FOAEPparams);
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(e, t, r, 1);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(r, t);
					e.AppendChild(t);
				}
			}

			//  Handles the DigestMethod element.
			string tempVar3 = FDigestMethod;
			if (((tempVar3 == null) ? 0 : tempVar3.Length) > 0)
			{
				//  Creates the element.
				t = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "DigestMethod");
				t["Algorithm"] = FDigestMethod;
				if (Formatter != null)
				{
					// The element has no text, so the plain AppendElement overload is used instead
					// of AppendElementWithText.
					Formatter.AppendElement(e, t);
				}
				else
				{
					e.AppendChild(t);
				}
			}

			return e;
		}

		public TElXMLEncryptionMethodType()
		{
		}
		public string Algorithm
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
		public int KeySize
		{
			get
			{
				return FKeySize;
			}
			set
			{
				FKeySize = value;
			}
		}
		public byte[] OAEPparams
		{
			get
			{
				return FOAEPparams;
			}
			set
			{
				FOAEPparams = value;
			}
		}
		public string DigestMethod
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
	}
}
