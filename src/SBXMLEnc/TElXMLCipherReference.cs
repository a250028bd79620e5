/*
 * Reads and writes the CipherReference element, whose URI attribute locates the cipher data and
 * whose optional Transforms child is held in a transform chain bound to the xmlenc namespace.
 * LoadFromXML clears state, validates the element, copies the URI and loads the chain through the
 * lazily created property. SaveToXML writes the URI only when it is non-empty and the chain only
 * when it has content. The CipherValue byte array stands apart: Clear, IsEmpty, LoadFromXML and
 * SaveToXML never touch it.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBXMLDefs;
using SBXMLCore;
using SBXMLTransform;
namespace SBXMLEnc
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TElXMLCipherReference : TElXMLCustomElement
	{
		protected internal byte[] FCipherValue;
		protected internal TElXMLTransformChain FTransformChain;
		protected internal string FURI;

		/// <summary>
		/// Creates the chain on first access, tied to the xmlenc namespace, so LoadFromXML can fill
		/// it without a null check.
		/// </summary>
		protected internal TElXMLTransformChain GetTransformChain()
		{
			// Lazy loading
			if (FTransformChain == null)
			{
				FTransformChain = new TElXMLTransformChain("http://www.w3.org/2001/04/xmlenc#");
			}

			return FTransformChain;
		}

		public override void Clear()
		{
			base.Clear();
			FURI = "";
			object tempObject = FTransformChain;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			FTransformChain = tempObject as TElXMLTransformChain;
		}

		public bool IsEmpty()
		{
			string tempVar = FURI;
			// Empty when the URI is null or "" and the chain is either absent or reports empty.
			return ((tempVar == null) ? 0 : tempVar.Length) == 0 && ((FTransformChain != null) ? FTransformChain.IsEmpty() : true);
		}
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLCipherReference _;
			_ = this;
			TElXMLDOMElement e;
			Clear();
			if (Element == null)
			{
				throw new EElXMLEncryptedDataStructureError("No XML element available.");
			}
			// Same check as CipherData: the name must be CipherReference, and either the namespace
			// is xmlenc or the prefix is xenc.
			if (!((Element.LocalName != "CipherReference")) ? (Element.NamespaceURI != "http://www.w3.org/2001/04/xmlenc#" && Element.Prefix != "xenc") : true)
			{
				throw new EElXMLEncryptedDataStructureError("Invalid XML element.");
			}
			FXMLElement = Element;
			// Taken as the attribute indexer returns it; SaveToXML skips the attribute when this
			// is null or zero-length.
			FURI = Element["URI"];

			//  Handles the Transforms element.
			e = (TElXMLDOMElement)SBXMLSec.__Global.FindChildElementEnc(Element, "Transforms");
			if (e != null)
			{
				// Uses the property so the lazy getter creates the chain before it is loaded.
				_.TransformChain.LoadFromXML(e);
			}
		}
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement e;
			TElXMLDOMElement r;

			//  if no document specified RAISE an exception
			if (Document == null)
			{
				throw new EElXMLEncryptionError("No XML document available.");
			}

			//  Creates the CipherReference element.
			e = Document.CreateElementNS("http://www.w3.org/2001/04/xmlenc#", "CipherReference");
			FXMLElement = e;

			//  Handles the URI attribute.
			string tempVar = FURI;
			if (((tempVar == null) ? 0 : tempVar.Length) > 0)
			{
				e["URI"] = FURI;
			}

			try
			{
				//  Saves the transform chain only when it holds transforms.
				if ((FTransformChain != null) && !FTransformChain.IsEmpty())
				{
					if (Formatter != null)
					{
						// With a formatter the chain is appended through it; otherwise the chain
						// serializes itself and the result is appended directly.
						Formatter.AppendElement(e, FTransformChain, Document);
					}
					else
					{
						r = FTransformChain.SaveToXML(Document, Formatter);
						e.AppendChild(r);
					}
				}
			}
			catch
			{
				// If saving the chain fails, the new element is freed and the exception rethrown,
				// so the caller never receives a partly built element.
				object tempObject = e;
				SBUtils.__Global.FreeAndNil(ref tempObject);
				e = tempObject as TElXMLDOMElement;
				throw;
			}

			return e;
		}

		public TElXMLCipherReference()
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
		public TElXMLTransformChain TransformChain
		{
			get
			{
				TElXMLCipherReference tempVar = this;
				return tempVar.GetTransformChain();
			}
			set
			{
				FTransformChain = value;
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
				FURI = value;
			}
		}
	}
}
