/*
 * Holds one counter-signature element as a deep copy of the Signature DOM element found under it.
 * LoadFromXML clears state, checks the element's local name case-insensitively and its namespace
 * exactly, stores the element and clones the Signature child that FindChildElementSig locates.
 * SaveToXML builds a fresh element in the target document and appends a clone of the held
 * signature, through the formatter when one is given. The Signature property returns and stores
 * the element itself, without copying it.
 */
using System;
using SBXMLCore;
using SBXMLUtils;
using SBUtils;
using SBXMLDefs;
using SBXMLSec;
using System.Runtime.InteropServices;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	[ComVisible(true)]
	
	public partial class TElXMLCounterSignature : TElXMLAdESElement
	{
		
		
		protected TElXMLDOMElement FSignature;
		
		public TElXMLCounterSignature(System.Int16 AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
		}
		
		public override void  Clear()
		{
			base.Clear();
			
			// FreeAndNil takes a ref parameter typed as object, so the typed field passes through
			// an object temporary and is written back with whatever the call leaves there.
			object __tmp = this.FSignature;
            SBUtils.__Global.FreeAndNil(ref __tmp);
            this.FSignature = (TElXMLDOMElement) __tmp;
		}
		
		public override bool IsEmpty()
		{
			// Emptiness depends only on whether a signature is held, so an element without a
			// Signature child loads as empty.
			return (this.FSignature == null);
		}
		
		public override void  LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement XElement;
			
			this.Clear();
			if (Element == null)
				throw new EElXMLAdESError ("No XML element available.");
			if ((!(Element is TElXMLDOMElement) || !(SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(this.FName))) || (Element.NamespaceURI != this.FNamespaceURI))
				throw new EElXMLAdESError ("Invalid XML element.");
			
			this.FXMLElement = Element;

			XElement = (TElXMLDOMElement) SBXMLSec.__Global.FindChildElementSig(Element, "Signature");
			if (XElement != null)
				this.FSignature = (TElXMLDOMElement) XElement.CloneNode(true);
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement XSElement;
			TElXMLDOMElement XElement;
			
			if (Document == null)
				throw new EElXMLAdESError ("No XML document available.");
			
			XSElement = Document.CreateElementNS(FNamespaceURI, FName);
			this.FXMLElement = XSElement;
			
			if (this.FSignature != null)
			{
				// The two-argument CloneNode makes the copy for the target document, so it can be
				// appended there even when it was loaded from another document.
				XElement = (TElXMLDOMElement) this.FSignature.CloneNode(true, Document);
				if (Formatter != null)
					Formatter.AppendElement(XSElement, XElement);
				else
					XSElement.AppendChild(XElement);
			}
			
			return XSElement;
		}
		
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLCounterSignature.MetaClass.instance;
		}
        
		
		
		
		public  TElXMLDOMElement Signature
		{
			get
			{
				return FSignature;
			}
			
			set
			{
				FSignature = value;
			}
			
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly TElXMLCounterSignature.MetaClass instance = new TElXMLCounterSignature.MetaClass();

			protected internal MetaClass()
			{
			}

			public static TElXMLCounterSignature.MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLCounterSignature);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLCounterSignature(AVersion, AName, SupportedV141);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLCounterSignature(AVersion, AName);
			}

			public object @new(short AVersion)
			{
				return new TElXMLCounterSignature(AVersion);
			}
		}
	}
}
