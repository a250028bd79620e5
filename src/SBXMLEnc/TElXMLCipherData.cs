/*
 * Reads and writes the XML Encryption CipherData element, which carries either raw cipher bytes
 * (Base64 text in a CipherValue child) or a CipherReference child. LoadFromXML clears the object,
 * checks the element, then fills the byte array and, through the lazily created reference, the
 * reference object. SaveToXML builds a new element and writes the bytes when any exist, otherwise
 * a non-empty reference, and otherwise throws. IsEmpty treats an absent reference the same as an
 * empty one.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBXMLTransform;
using SBXMLUtils;

namespace SBXMLEnc
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLCipherData : TElXMLCustomElement
	{
		/// <summary>
		/// Raw cipher bytes; null and a zero-length array both count as "no value" in IsEmpty and
		/// SaveToXML.
		/// </summary>
		protected internal byte[] FCipherValue;
		protected internal TElXMLCipherReference FCipherReference;

		/// <summary>
		/// Creates the reference on first access so LoadFromXML and callers can fill it without a
		/// null check; a created but unfilled reference still counts as empty in IsEmpty and
		/// SaveToXML.
		/// </summary>
		protected internal TElXMLCipherReference GetCipherReference()
		{
			// Lazy loading
			if (FCipherReference == null)
			{
				FCipherReference = new TElXMLCipherReference();
			}

			return FCipherReference;
		}

		public override void Clear()
		{
			base.Clear();
			// Drops the bytes and frees the reference; the next read of CipherReference creates a
			// fresh one.
			SBUtils.__Global.SetLength(ref FCipherValue, 0);
			object tempObject = FCipherReference;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FCipherReference = tempObject as TElXMLCipherReference;
		}

		public bool IsEmpty()
		{
			byte[] tempVar = FCipherValue;
			// True only when there are no bytes and the reference is either absent or reports
			// empty itself.
			return ((tempVar == null) ? 0 : tempVar.Length) == 0 && ((FCipherReference != null) ? FCipherReference.IsEmpty() : true);
		}
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLCipherData _;

			TElXMLDOMElement e;
			_ = this;
			Clear();
			if (Element == null)
			{
				throw new EElXMLEncryptedDataStructureError("No XML element available.");
			}
			// Throws unless the local name is CipherData and either the namespace is the xmlenc
			// one or the prefix is xenc; a matching prefix alone is enough even under another
			// namespace.
			if (!((Element.LocalName != "CipherData")) ? (Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#" && Element.Prefix != "xenc") : true)
			{
				throw new EElXMLEncryptedDataStructureError("Invalid XML element.");
			}
			FXMLElement = Element;
			e = (TElXMLDOMElement)SBXMLSec.__Global.FindChildElementEnc(Element, "CipherValue");
			if (e != null)
			{
				FCipherValue = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(e));
			}
			e = (TElXMLDOMElement)SBXMLSec.__Global.FindChildElementEnc(Element, "CipherReference");
			if (e != null)
			{
				// Goes through the property so the lazy getter creates the reference first; if
				// both children are present both are loaded, though SaveToXML later writes only
				// one of them.
				_.CipherReference.LoadFromXML(e);
			}
		}
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement e;
			TElXMLDOMElement t;
			string r;

			//  if no document specified RAISE an exception
			if (Document == null)
			{
				throw new EElXMLEncryptionError("No XML document available.");
			}

			//  Creates the CipherData element.
			e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "CipherData");
			FXMLElement = e;

			//  Resolves whether we deal with value or reference.
			byte[] tempVar = FCipherValue;
			// Bytes take priority, so when both bytes and a reference are set only CipherValue is
			// written.
			if (((tempVar == null) ? 0 : tempVar.Length) > 0)
			{
				//  Creates the CipherValue element.
				t = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "CipherValue");
				r = SBXMLUtils.__Global.ConvertToBase64String(FCipherValue);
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
			else if ((FCipherReference != null) && !FCipherReference.IsEmpty())
			{
				if (Formatter != null)
				{
					Formatter.AppendElement(e, FCipherReference, Document);
				}
				else
				{
					t = FCipherReference.SaveToXML(Document);
					e.AppendChild(t);
				}
			}
			else
			{
				// Frees the half-built element before throwing, so no element is returned when
				// neither bytes nor a non-empty reference exist.
				object tempObject = e;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				e = tempObject as TElXMLDOMElement;
				throw new EElXMLEncryptionError("CipherValue is missing");
			}

			return e;
		}

		public TElXMLCipherData()
		{
		}
		public byte[] CipherValue
		{
			get
			{
				return FCipherValue;
			}
			set
			{
				FCipherValue = value;
			}
		}
		public TElXMLCipherReference CipherReference
		{
			get
			{
				TElXMLCipherData tempVar = this;
				return tempVar.GetCipherReference();
			}
			set
			{
				FCipherReference = value;
			}
		}
	}
}
