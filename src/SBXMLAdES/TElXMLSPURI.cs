/*
 * Wraps a single URI string carried as the text content of an XML element. Loading checks the name
 * case-insensitively and the namespace exactly, then takes the element's text. Saving creates a
 * new element and writes the URI as its text, through the formatter when one is given. A null or
 * empty URI makes the object empty.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

using SBUtils;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLCore;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class TElXMLSPURI : TElXMLAdESElement
	{
		protected string FURI;
		
		public TElXMLSPURI(short AVersion, string AName, bool SupportedV141)
			: base(AVersion, AName, SupportedV141)
		{
			return;
		}

		public override void Clear()
		{
			base.Clear();
			FURI = "";
		}

		public override bool IsEmpty()
		{
			return (FURI ?? "").Length == 0;
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Clears first, so a rejected element leaves no earlier URI behind.
			this.Clear();
			if (Element == null)
			{
				throw new EElXMLAdESError("No XML element available.");
			}
			if (Element is TElXMLDOMElement)
			{
				// The local name is compared case-insensitively; the namespace check below is
				// exact.
				if (!(SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(FName)))
				{
					throw new EElXMLAdESError("Invalid XML element.");
				}
			}
			if (Element.NamespaceURI != FNamespaceURI)
			{
				throw new EElXMLAdESError("Invalid XML element.");
			}
			FXMLElement = Element;
			// The element's text becomes the URI; child elements are not read.
			FURI = SBXMLUtils.__Global.GetStrictTextFromXMLElement(Element);
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement result = null;
			if (Document == null)
			{
				throw new EElXMLAdESError("No XML document available.");
			}
			// SaveToXML does not consult IsEmpty; the element is created whatever FURI holds.
			result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = result;
			if (Formatter != null)
			{
				Formatter.AppendText(result, FURI, 0);
			}
			else
			{
				SBXMLUtils.__Global.AddTextToXMLElement(FURI, result);
			}
			return result;
		}
		
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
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

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElXMLAdESElement.MetaClass
		{
			protected internal MetaClass()
			{
			}
			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}
			internal static readonly TElXMLSPURI.MetaClass instance = new TElXMLSPURI.MetaClass();
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLSPURI);
				}
			}

			public override Object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLSPURI(AVersion, AName, SupportedV141);
			}

			public Object @new(short AVersion, string AName)
			{
				return new TElXMLSPURI(AVersion, AName);
			}

			public Object @new(short AVersion)
			{
				return new TElXMLSPURI(AVersion);
			}
		}
	}
}
