/*
 * Holds a signature-policy-identifier element that either marks the policy as implied or carries
 * an explicit TElXMLSignaturePolicyId. The implied flag and the policy id interact: the
 * constructor sets the flag only for version 1, Clear drops the id and sets the flag, and clearing
 * the flag creates an id if none exists. Reading SignaturePolicyId always yields an object.
 * SaveToXML writes a single child: SignaturePolicyImplied when the flag is set, and the policy id
 * otherwise.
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
	
	public partial class TElXMLSignaturePolicyIdentifier : TElXMLAdESElement
	{
		
		
		protected TElXMLSignaturePolicyId FSignaturePolicyId;
		
		protected bool FSignaturePolicyImplied;
		
		
		
		
		
		/// <summary>
		/// The policy id is created with only the version on first read, so callers and SaveToXML
		/// never get null from the property.
		/// </summary>
		protected TElXMLSignaturePolicyId GetSignaturePolicyId()
		{
			if (FSignaturePolicyId == null)
				FSignaturePolicyId = new TElXMLSignaturePolicyId(FVersion);
			return FSignaturePolicyId;
		}
		
		
		protected void  SetSignaturePolicyImplied(bool Value)
		{
			this.FSignaturePolicyImplied = Value;
			// Turning the flag off guarantees an explicit policy id exists for SaveToXML to write;
			// turning it on leaves any existing id in place.
			if ((!this.FSignaturePolicyImplied) && (this.FSignaturePolicyId == null))
				this.FSignaturePolicyId = new TElXMLSignaturePolicyId(this.FVersion);
		}
		
		
		public TElXMLSignaturePolicyIdentifier(System.Int16 AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			// Only version 1 starts as implied; other versions start with the flag off and no
			// policy id.
			FSignaturePolicyImplied = AVersion == 1;
		}
		
		public override void  Assign(TElXMLAdESElement Source)
		{
			TElXMLSignaturePolicyIdentifier XSource;
			
			if (!(Source is TElXMLSignaturePolicyIdentifier))
				throw new EElXMLAdESError ("Invalid type cast");
			
			base.Assign(Source);
			XSource = (TElXMLSignaturePolicyIdentifier) Source;
			
			this.FSignaturePolicyImplied = XSource.FSignaturePolicyImplied;

            // The current id is released first. The source's id, if any, is then copied into a new
            // object that the property getter creates.
            object __tmp = this.FSignaturePolicyId;
            SBUtils.__Global.FreeAndNil(ref __tmp);
            this.FSignaturePolicyId = (TElXMLSignaturePolicyId) __tmp;

			if (XSource.FSignaturePolicyId != null)
				this.SignaturePolicyId.Assign(XSource.FSignaturePolicyId);
		}
		
		public override void  Clear()
		{
			base.Clear();

            object __tmp = this.FSignaturePolicyId;
            SBUtils.__Global.FreeAndNil(ref __tmp); 
            this.FSignaturePolicyId = (TElXMLSignaturePolicyId) __tmp;

			// After Clear the flag is set, so IsEmpty returns false; LoadFromXML overwrites the
			// flag right after.
			this.FSignaturePolicyImplied = true;
		}
		
		public override bool IsEmpty()
		{
			// The element is empty only when the flag is off and the policy id is missing or
			// empty; a fresh version-1 object, for example, is not empty because it is implied.
			return (this.FSignaturePolicyId != null? this.FSignaturePolicyId.IsEmpty() : true) && !this.FSignaturePolicyImplied;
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
			
			XElement = (TElXMLDOMElement) SBXMLSec.__Global.FindChildElementXAdES(Element, "SignaturePolicyId", FNamespaceURI);
			if (XElement != null)
				this.SignaturePolicyId.LoadFromXML((TElXMLDOMElement) XElement);
			
			XElement = (TElXMLDOMElement) SBXMLSec.__Global.FindChildElementXAdES(Element, "SignaturePolicyImplied", FNamespaceURI);
			// The flag follows only the presence of the child. If both children exist, both the id
			// and the flag are kept, and a later save writes only the implied marker.
			this.FSignaturePolicyImplied = XElement != null;
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement XElement;
			
			if (Document == null)
				throw new EElXMLAdESError ("No XML document available.");
			
			XElement = Document.CreateElementNS(FNamespaceURI, FName);
			this.FXMLElement = XElement;
			
			// When not implied, the property getter supplies an empty policy id if none was loaded
			// or set, so a SignaturePolicyId child is always written.
			if (this.FSignaturePolicyImplied)
			{
				TElXMLDOMElement XSElement = Document.CreateElementNS(FNamespaceURI, "SignaturePolicyImplied");
				if (Formatter != null)
					Formatter.AppendElement(XElement, XSElement);
				else
					XElement.AppendChild(XSElement);
			}
			else if (Formatter != null)
				Formatter.AppendElement(XElement, (TElXMLCustomElement) SignaturePolicyId, Document);
			else
				XElement.AppendChild(SignaturePolicyId.SaveToXML(Document));
			
			return XElement;
		}
		
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLSignaturePolicyIdentifier.MetaClass.instance;
		}
        
		
		
		
		public  TElXMLSignaturePolicyId SignaturePolicyId
		{
			get
			{
				return GetSignaturePolicyId();
			}
			
			set
			{
				FSignaturePolicyId = value;
			}
			
		}
		
		public  bool SignaturePolicyImplied
		{
			get
			{
				return FSignaturePolicyImplied;
			}
			
			set
			{
				SetSignaturePolicyImplied(value);
			}
			
		}

		[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
		public class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly TElXMLSignaturePolicyIdentifier.MetaClass instance = new TElXMLSignaturePolicyIdentifier.MetaClass();

			protected internal MetaClass()
			{
			}

			public static TElXMLSignaturePolicyIdentifier.MetaClass Instance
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
					return typeof(TElXMLSignaturePolicyIdentifier);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLSignaturePolicyIdentifier(AVersion, AName, SupportedV141);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLSignaturePolicyIdentifier(AVersion, AName);
			}

			public object @new(short AVersion)
			{
				return new TElXMLSignaturePolicyIdentifier(AVersion);
			}
		}
	}
}
