/*
 * Represents a user notice made of an optional notice reference and an explicit text string,
 * stored as NoticeRef and ExplicitTex child elements. The reference is created lazily by the
 * NoticeRef getter and released by Clear, so FNoticeRef can be null, and code inside the class
 * checks for that before use. On save, only non-empty parts are written, NoticeRef before
 * ExplicitTex.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;

using SBUtils;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLCore;
using SBXMLSec;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public partial class TElXMLSPUserNotice : TElXMLAdESElement
	{
		protected string FExplicitTex;
		
		protected TElXMLNoticeReference FNoticeRef;
		
		/// <summary>
		/// Lazy creation: when the field is null, reading NoticeRef builds an empty reference with
		/// this element's version and the name NoticeRef.
		/// </summary>
		protected TElXMLNoticeReference GetNoticeRef()
		{
			if (FNoticeRef == null)
			{
				FNoticeRef = new TElXMLNoticeReference(FVersion, "NoticeRef");
			}
			return FNoticeRef;
		}
		
		public TElXMLSPUserNotice(short AVersion, string AName, bool SupportedV141)
			: base(AVersion, AName, SupportedV141)
		{
			return;
		}

		/// <summary>
		/// Releases the notice reference and leaves the field null instead of clearing it; the next
		/// NoticeRef read builds a new one.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			FExplicitTex = "";
			object o = FNoticeRef;
			SBUtils.__Global.FreeAndNil(ref o);
			FNoticeRef = o as TElXMLNoticeReference;
		}

		public override bool IsEmpty()
		{
			// Null text and a missing or empty reference both count as empty.
			return ((FExplicitTex ?? "").Length == 0) && ((FNoticeRef == null) || (FNoticeRef.IsEmpty()));
		}
		
		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			TElXMLDOMElement o = null;
			this.Clear();
			if (Element == null)
			{
				throw new EElXMLAdESError("No XML element available.");
			}
			if (Element is TElXMLDOMElement)
			{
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
			o = SBXMLSec.__Global.FindChildElementXAdES(Element, "NoticeRef", FNamespaceURI);
			if (o != null)
			{
				// Uses the property, not the field, because Clear above has just set the field to
				// null and the getter recreates it.
				NoticeRef.LoadFromXML(o);
			}
			o = SBXMLSec.__Global.FindChildElementXAdES(Element, "ExplicitTex", FNamespaceURI);
			if (o != null)
			{
				FExplicitTex = SBXMLUtils.__Global.GetStrictTextFromXMLElement(o);
			}
		}
		
		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			TElXMLDOMElement result = null;
			TElXMLDOMElement o = null;
			if (Document == null)
			{
				throw new EElXMLAdESError("No XML document available.");
			}
			result = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = result;
			// A reference that is missing or empty is left out of the output.
			if (FNoticeRef != null && !(FNoticeRef.IsEmpty()))
			{
				if (Formatter != null)
				{
					Formatter.AppendElement(result, FNoticeRef, Document);
				}
				else
				{
					result.AppendChild(FNoticeRef.SaveToXML(Document));
				}
			}
			// ExplicitTex is written only when non-empty.
			if ((FExplicitTex ?? "").Length > 0)
			{
				o = Document.CreateElementNS(FNamespaceURI, "ExplicitTex");
				if (Formatter != null)
				{
					Formatter.AppendElementWithText(result, o, FExplicitTex, 0);
				}
				else
				{
					SBXMLUtils.__Global.AddTextToXMLElement(FExplicitTex, o);
					result.AppendChild(o);
				}
			}
			return result;
		}
		
		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}
		
		/// <summary>
		/// Setting null is allowed; the getter then creates a new reference on the next read.
		/// </summary>
		public TElXMLNoticeReference NoticeRef
		{
			get
			{
				return GetNoticeRef();
			}
			set
			{
				FNoticeRef = value;
			}
		}

		public string ExplicitTex
		{
			get
			{
				return FExplicitTex;
			}
			set
			{
				FExplicitTex = value;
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
			internal static readonly TElXMLSPUserNotice.MetaClass instance = new TElXMLSPUserNotice.MetaClass();
			
			public override System.Type ActualType
			{
				get
				{
					return typeof(TElXMLSPUserNotice);
				}
			}

			public override Object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLSPUserNotice(AVersion, AName, SupportedV141);
			}

			public Object @new(short AVersion, string AName)
			{
				return new TElXMLSPUserNotice(AVersion, AName);
			}

			public Object @new(short AVersion)
			{
				return new TElXMLSPUserNotice(AVersion);
			}
		}
	}
}
