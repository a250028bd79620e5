/*
 * Models an include entry that names the data a timestamp covers by URI, reads and writes it as an
 * XML element, and feeds that data into a running hash. LoadFromXML and SaveToXML carry only the
 * URI and the referencedData flag. The data comes from a context the caller sets through URIData,
 * URINode or URIReference before calling ProcessIncludeData, which uses the first one present. The
 * nested MetaClass lets code create instances without naming the type.
 */
using System;
using System.Runtime.InteropServices;
using SBXMLCore;
using SBXMLSec;
using SBXMLDefs;

namespace SBXMLAdES
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public partial class TElXMLInclude : TElXMLAdESElement
	{
		/// <summary>
		/// Parsed from the referencedData attribute; when true, URINode or URIReference is treated
		/// as an XML Signature Reference rather than as plain content.
		/// </summary>
		protected bool FReferencedData;

		protected string FURI;

		protected byte[] FURIData;

		protected TElXMLDOMNode FURINode;

		protected TElXMLReference FURIReference;

		public TElXMLInclude(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
		{
			FURI = "";
		}

		public override void Clear()
		{
			base.Clear();
			FReferencedData = false;
			FURI = "";
			SBUtils.__Global.SetLength(ref FURIData, 0);
			FURINode = null;
			FURIReference = null;
		}

		public override bool IsEmpty()
		{
			string uri = FURI;
			int uriLength;
			if (uri != null)
			{
				uriLength = uri.Length;
			}
			else
			{
				uriLength = 0;
			}
			return uriLength == 0;
		}

		public override void LoadFromXML(TElXMLDOMElement Element)
		{
			// Clear runs before the null check, so even a failed load leaves URIData, URINode and
			// URIReference reset.
			Clear();
			if (Element == null)
			{
				throw new EElXMLAdESError("No XML element available.");
			}
			// The local name is compared case-insensitively, but the namespace must match exactly.
			if (((Element is TElXMLDOMElement) ? (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) : (true)) || Element.NamespaceURI != FNamespaceURI)
			{
				throw new EElXMLAdESError("Invalid XML element.");
			}
			FXMLElement = Element;
			// Example: referencedData=" TRUE " trims and lowers to "true", so the flag is set;
			// "yes", "0" or a missing attribute leaves it false.
			string referencedData = Element["referencedData"].Trim().ToLower();
			FReferencedData = referencedData == "true" || referencedData == "1";
			FURI = Element["URI"];
			string uri = FURI;
			int uriLength;
			if (uri != null)
			{
				uriLength = uri.Length;
			}
			else
			{
				uriLength = 0;
			}
			// Falls back to a lowercase uri attribute only when URI is absent or empty.
			if (uriLength == 0)
			{
				FURI = Element["uri"];
			}
		}

		public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
		{
			if (Document == null)
			{
				throw new EElXMLAdESError("No XML document available.");
			}
			TElXMLDOMElement element = Document.CreateElementNS(FNamespaceURI, FName);
			FXMLElement = element;
			element["URI"] = FURI;
			// true is written whenever the flag is set; false is written only when a Reference
			// context exists, either URIReference or a URINode that is a Reference element in the
			// XML Signature namespace; otherwise the attribute is omitted.
			if (FReferencedData)
			{
				element["referencedData"] = "true";
			}
			else if (FURIReference != null || (FURINode != null && FURINode.NodeType == 1 && ((FURINode as TElXMLDOMElement).NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") && SBUtils.__Global.LowerCase((FURINode as TElXMLDOMElement).LocalName) == "reference"))
			{
				element["referencedData"] = "false";
			}
			return element;
		}

		/// <summary>
		/// Adds the included data to HashFunc without finishing it, so several includes can be
		/// hashed in sequence into one digest. Contexts are tried in the order URIData, URINode,
		/// URIReference; it throws when none is set or the context conflicts with the flag.
		/// </summary>
		public void ProcessIncludeData(short CanonicalizationMethod, SBHashFunction.TElHashFunction HashFunc)
		{
			byte[] data = SBUtils.__Global.EmptyArray;
			byte[] uriData = FURIData;
			int uriDataLength;
			if (uriData != null)
			{
				uriDataLength = uriData.Length;
			}
			else
			{
				uriDataLength = 0;
			}
			if (uriDataLength > 0)
			{
				data = FURIData;
			}
			else if (FURINode != null)
			{
				if (FReferencedData)
				{
					// A referenced node must be an element (node type 1), since it is loaded as a
					// Reference.
					if (FURINode.NodeType != 1)
					{
						throw new EElXMLAdESError("Include has a wrong context.");
					}
					TElXMLReference reference=new TElXMLReference();
					try
					{
						reference.LoadFromXML(FURINode as TElXMLDOMElement);
						TElXMLDOMNode target = null;
						string referenceURI = reference.URI;
						int referenceURILength;
						if (referenceURI != null)
						{
							referenceURILength = referenceURI.Length;
						}
						else
						{
							referenceURILength = 0;
						}
						// An empty Reference URI selects the whole document through its root
						// element.
						if (referenceURILength == 0)
						{
							target = FURINode.OwnerDocument.DocumentElement;
						}
						else
						{
							// Failures while extracting or searching for the id are swallowed, so
							// they surface below as the missing-context error.
							try
							{
								string id = SBXMLUtils.__Global.ExtractIdFromLocalURI(reference.URI);
								if (id != "")
								{
									target = SBXMLUtils.__Global.FindElementById(FURINode.OwnerDocument.DocumentElement, id);
								}
							}
							catch
							{}
						}
						if (target == null)
						{
							throw new EElXMLAdESError("Reference require context.");
						}
						// The bytes hashed are the output of the Reference's transform chain
						// applied to the resolved element, not the Reference element itself.
						data = reference.TransformChain.TransformData(target);
					}
					finally
					{
						object obj = reference;
						SBUtils.__Global.FreeAndNil(ref obj);
						reference = obj as TElXMLReference;
					}
				}
				else
				{
					// Without the flag, the node is hashed as its canonical outer XML, using the
					// caller's canonicalization method and encoded as UTF-8.
					string canonical = FURINode.GetOuterXMLCanonical(CanonicalizationMethod);
					data = SBUtils.__Global.StrToUTF8(canonical);
				}
			}
			else
			{
				if (FURIReference != null)
				{
					if (!FReferencedData)
					{
						throw new EElXMLAdESError("Include has a wrong context.");
					}
					// The Reference hashes its own data into HashFunc, so this path returns before
					// the common update below.
					FURIReference.ProcessData(HashFunc);
					return;
				}
				throw new EElXMLAdESError("Include require context.");
			}
			if (((data != null) ? (data.Length) : (0)) > 0)
			{
				HashFunc.Update(data, 0, (data != null) ? (data.Length) : (0));
			}
		}

		public override TElXMLAdESElement.MetaClass GetMetaClass()
		{
			return TElXMLInclude.MetaClass.instance;
		}

		public bool ReferencedData
		{
			get
			{
				return FReferencedData;
			}
			set
			{
				FReferencedData = value;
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

		public byte[] URIData
		{
			get
			{
				return FURIData;
			}
			set
			{
				FURIData = value;
			}
		}

		public TElXMLDOMNode URINode
		{
			get
			{
				return FURINode;
			}
			set
			{
				FURINode = value;
			}
		}

		public TElXMLReference URIReference
		{
			get
			{
				return FURIReference;
			}
			set
			{
				FURIReference = value;
			}
		}

		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : TElXMLAdESElement.MetaClass
		{
			internal static readonly MetaClass instance = new MetaClass();

			public static MetaClass Instance
			{
				get
				{
					return instance;
				}
			}

			protected internal MetaClass()
			{
			}

			public override Type ActualType
			{
				get
				{
					return typeof(TElXMLInclude);
				}
			}

			public override object @new(short AVersion, string AName, bool SupportedV141)
			{
				return new TElXMLInclude(AVersion, AName, SupportedV141);
			}

			public object @new(short AVersion, string AName)
			{
				return new TElXMLInclude(AVersion, AName);
			}

			public object @new(short AVersion)
			{
				return new TElXMLInclude(AVersion);
			}
		}
	}
}
