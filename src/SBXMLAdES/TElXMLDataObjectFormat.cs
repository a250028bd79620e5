/*
 * Represents a data-object-format element made of an ObjectReference attribute, optional
 * Description, MimeType and Encoding text children, and an optional object identifier child.
 * LoadFromXML clears state, validates the element's name and namespace, and fills each part from
 * the matching child in this element's namespace. SaveToXML writes the attribute and then only the
 * non-empty parts, in a fixed order. The identifier is created on first access through the
 * ObjectIdentifier property, so its field may stay null, and IsEmpty, Clear and SaveToXML all
 * handle that case.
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
	
	public partial class TElXMLDataObjectFormat : TElXMLAdESElement
	{
		
		
		/// <summary>
		/// This stays null until the property or LoadFromXML needs it, or a caller assigns one.
		/// Assigning null through the setter returns it to that state, and the next read creates a
		/// fresh identifier.
		/// </summary>
		protected TElXMLObjectIdentifier FObjectIdentifier;
		
		protected string FMimeType;
		
		protected string FDescription;
		
		protected string FObjectReference;
		
		protected string FEncoding;
		
		
		protected TElXMLObjectIdentifier GetObjectIdentifier()
		{
			// The identifier is created lazily with only the version, so reading the property on a
			// fresh object yields an empty identifier instead of null.
			if (FObjectIdentifier == null)
				FObjectIdentifier = new TElXMLObjectIdentifier(FVersion);
			return FObjectIdentifier;
		}
		
		public TElXMLDataObjectFormat(System.Int16 AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
		}
		
		public override void  Clear()
		{
			base.Clear();
			this.FDescription = "";
			// The identifier object is cleared but kept, so a later IsEmpty or SaveToXML examines
			// its contents rather than skipping a null.
			if (FObjectIdentifier != null)
				FObjectIdentifier.Clear();
			this.FObjectReference = "";

           
			this.FMimeType = "";
			this.FEncoding = "";
		}
		
		public override bool IsEmpty()
		{
			// Null and empty strings count alike, and a missing identifier counts as empty; for
			// example, ObjectReference "#obj1" on its own makes this false.
			return ((this.FDescription == null)?0:this.FDescription.Length) == 0 && ((this.FMimeType == null)?0:this.FMimeType.Length) == 0 && ((this.FEncoding == null)?0:this.FEncoding.Length) == 0 && ((this.FObjectReference == null)?0:this.FObjectReference.Length) == 0 && (FObjectIdentifier != null? FObjectIdentifier.IsEmpty() : true);
		}
		
		public override void  LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement XElement;
			
			this.Clear();
			if (Element == null)
				throw new EElXMLAdESError ("No XML element available.");
			if ((!(Element is TElXMLDOMElement) || !(SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(FName))) || (Element.NamespaceURI != FNamespaceURI))
				throw new EElXMLAdESError ("Invalid XML element.");

			this.FXMLElement = Element;
			this.FObjectReference = Element["ObjectReference"];
			
			XElement = (TElXMLDOMElement) SBXMLSec.__Global.FindChildElementXAdES(Element, "Description", FNamespaceURI);
			if (XElement != null)
				FDescription = SBXMLUtils.__Global.GetStrictTextFromXMLElement(XElement);
			
			XElement = (TElXMLDOMElement) SBXMLSec.__Global.FindChildElementXAdES(Element, "ObjectIdentifier", FNamespaceURI);
			if (XElement != null)
				this.ObjectIdentifier.LoadFromXML((TElXMLDOMElement) XElement);
			
			XElement = (TElXMLDOMElement) SBXMLSec.__Global.FindChildElementXAdES(Element, "MimeType", FNamespaceURI);
			if (XElement != null)
				FMimeType = SBXMLUtils.__Global.GetStrictTextFromXMLElement(XElement);
			
			XElement = (TElXMLDOMElement) SBXMLSec.__Global.FindChildElementXAdES(Element, "Encoding", FNamespaceURI);
			if (XElement != null)
				FEncoding = SBXMLUtils.__Global.GetStrictTextFromXMLElement(XElement);
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement XElement;
			TElXMLDOMElement XSElement;
			
			if (Document == null)
				throw new EElXMLAdESError ("No XML document available.");
			
			XSElement = Document.CreateElementNS(FNamespaceURI, FName);
			this.FXMLElement = XSElement;
			
			// The attribute is set on every save, even when the reference is empty, while the
			// child elements below are written only when they hold data.
			XSElement["ObjectReference"] = FObjectReference;
			// Children are emitted in the order Description, ObjectIdentifier, MimeType, Encoding,
			// whatever order they had when loaded.
			if (((this.FDescription == null)?0:this.FDescription.Length) > 0)
			{
				XElement = Document.CreateElementNS(FNamespaceURI, "Description");
				if (Formatter != null)
					Formatter.AppendElementWithText(XSElement, XElement, FDescription, 0);
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(FDescription, XElement);
					XSElement.AppendChild(XElement);
				}
			}
			
			// An identifier that was never created, or is empty, produces no child, so a loaded
			// element without ObjectIdentifier saves back without one.
			if (FObjectIdentifier != null && !FObjectIdentifier.IsEmpty())
			{
				if (Formatter != null)
					Formatter.AppendElement(XSElement, (TElXMLCustomElement) FObjectIdentifier, Document);
				else
				{
					XElement = FObjectIdentifier.SaveToXML(Document);
					XSElement.AppendChild(XElement);
				}
			}
			
			if (((this.FMimeType == null)?0:this.FMimeType.Length) > 0)
			{
				XElement = Document.CreateElementNS(FNamespaceURI, "MimeType");
				if (Formatter != null)
					Formatter.AppendElementWithText(XSElement, XElement, this.FMimeType, 0);
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(FMimeType, XElement);
					XSElement.AppendChild(XElement);
				}
			}
			
			if (((this.FEncoding == null)?0:this.FEncoding.Length) > 0)
			{
				XElement = Document.CreateElementNS(FNamespaceURI, "Encoding");
				if (Formatter != null)
					Formatter.AppendElementWithText(XSElement, XElement, FEncoding, 0);
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(FEncoding, XElement);
					XSElement.AppendChild(XElement);
				}
			}
			
			return XSElement;
		}
		
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLDataObjectFormat.MetaClass.instance;
		}
        
		
		
		
		public  string Description
		{
			get
			{
				return FDescription;
			}
			
			set
			{
				FDescription = value;
			}
			
		}
		
		public  TElXMLObjectIdentifier ObjectIdentifier
		{
			get
			{
				return GetObjectIdentifier();
			}
			
			set
			{
				FObjectIdentifier = value;
			}
			
		}
		
		public  string MimeType
		{
			get
			{
				return FMimeType;
			}
			
			set
			{
				FMimeType = value;
			}
			
		}
		
		public  string Encoding
		{
			get
			{
				return FEncoding;
			}
			
			set
			{
				FEncoding = value;
			}
			
		}
		
		public  string ObjectReference
		{
			get
			{
				return FObjectReference;
			}
			
			set
			{
				FObjectReference = value;
			}
			
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly TElXMLDataObjectFormat.MetaClass instance = new TElXMLDataObjectFormat.MetaClass();

			protected internal MetaClass()
			{
			}

			public static TElXMLDataObjectFormat.MetaClass Instance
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
					return typeof(TElXMLDataObjectFormat);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLDataObjectFormat(AVersion, AName, SupportedV141);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLDataObjectFormat(AVersion, AName);
			}

			public object @new(short AVersion)
			{
				return new TElXMLDataObjectFormat(AVersion);
			}
		}
	}
}
