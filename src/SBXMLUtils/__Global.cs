/*
 * Static helpers built on the SBXMLCore DOM. They parse XML strings into elements or node lists,
 * convert Base64, write and read element text with entity references, and find child or descendant
 * elements by name or by Id attribute. They also turn local '#id' URIs into ids, map
 * canonicalization codes to URIs and back, declare namespace prefixes, and format or parse XML
 * date-time strings. No state is shared; each method works only on its arguments and the nodes
 * passed in. The text writers emit entity references that the two text readers turn back into
 * characters.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBEncoding;
using SBXMLDefs;
using SBXMLCore;
namespace SBXMLUtils
{
	/// <summary>
	/// Holds only constants and static methods, so no instance is needed.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class __Global
	{
		/// <summary>
		/// Sentinel for the TimeZoneOffset argument of DateTimeToXMLString: when passed, no time
		/// zone suffix is written, whereas 0 writes "Z".
		/// </summary>
		public const int SB_XML_DATETIME_SKIP_TIMEZONE = -1000;

		/// <summary>
		/// Error messages shared by the Base64 helpers, ExtractIdFromLocalURI and the
		/// canonicalization mappings below.
		/// </summary>
		internal const string sFailedBase64Encode = "Encode to Base64 failed.";

		internal const string sFailedBase64Decode = "Decode from Base64 failed.";

		internal const string sFailedIdExtract = "Failed to extract Id (bad local URI).";

		internal const string sBadCanonicalizationMethod = "Bad canonicalization method.";

		public static TElXMLDOMElement ParseElementFromXMLString(string Data, TElXMLDOMDocument Document)
		{
			// A temporary container element whose only job is to let InnerXML parse Data inside
			// the given document.
			TElXMLDOMElement Result = Document.CreateElement(" ");
			try
			{
				Result.InnerXML = Data;
				// Succeeds only when the fragment is exactly one element. Text, several siblings
				// or a leading comment all give null.
				if ((Result.FirstChild != null) && ((Result.FirstChild.NextSibling == null) && Result.FirstChild is TElXMLDOMElement))
				{
					// The deep clone is taken before the finally block frees the container, so the
					// returned element does not depend on it.
					return (Result.FirstChild.CloneNode(true)) as TElXMLDOMElement;
				}
				return null;
			}
			finally
			{
				// FreeAndNil takes an object by ref, so the element goes through an object
				// variable and is read back, which leaves it null.
				object dummy = Result;
				SBUtils.__Global.FreeAndNil(ref dummy);
				Result = dummy as TElXMLDOMElement;
			}
		}

		public static TElXMLDOMNodeList ParseNodeListFromXMLString(string Data, TElXMLDOMDocument Document)
		{
			TElXMLDOMNodeList Result;
			TElXMLDOMElement Element;
			// Same container trick as ParseElementFromXMLString, but on success the container is
			// passed into the node list rather than freed here.
			Element = Document.CreateElement(" ");
			Element.InnerXML = Data;
			if (Element.HasChildNodes())
			{
				Result = new TElXMLDOMNodeList(Element, true);
			}
			else
			{
				// With no children there is nothing to return, so the container is released and
				// the result is null.
				object dummy = Element;
				SBUtils.__Global.FreeAndNil(ref dummy);
				Element = dummy as TElXMLDOMElement;
				Result = null;
			}

			return Result;
		}

		public static string ConvertToBase64String(byte[] Buf)
		{
			string Result;
			int sz;
			byte[] b64buf = null;
			// Null and empty input both give an empty string without calling the encoder.
			if ((Buf != null ? Buf.Length : 0) == 0)
			{
				Result = string.Empty;
				return Result;
			}

			sz = 0;
			// The first call runs with a zero size and null buffer; the size it reports in sz is
			// then used to allocate the buffer for the real encode.
			SBEncoding.__Global.Base64Encode(Buf, ref b64buf, ref sz, false);
			SBUtils.__Global.SetLength(ref b64buf, sz);
			// Only the second call's result is checked; a false return raises EElXMLError.
			if (!(SBEncoding.__Global.Base64Encode(Buf, ref b64buf, ref sz, false)))
			{
				throw new EElXMLError(sFailedBase64Encode);
			}

			// Trims the buffer to the length the encoder actually wrote before it is turned into a
			// string.
			SBUtils.__Global.SetLength(ref b64buf, sz);
			Result = SBUtils.__Global.StringOfBytes(b64buf);
			return Result;
		}

		public static byte[] ConvertFromBase64String(string S)
		{
			byte[] Result = null;
			byte[] Buf = null;
			int Idx;
			int I;
			int R;
			// Null or empty input returns an empty array rather than null.
			if ((S != null ? S.Length : 0) == 0)
			{
				SBUtils.__Global.SetLength(ref Result, 0);
				return Result;
			}

			// The buffer is sized for every character, then filled only with the kept ones and
			// shrunk to Idx afterwards.
			SBUtils.__Global.SetLength(ref Buf, S != null ? S.Length : 0);
			Idx = 0;
			R = (S != null ? S.Length : 0) - 1;
			I = 0;
			if (I <= R)
			{
				R++;
				do
				{
					// Keeps only characters whose low byte is above 32, so spaces, tabs and line
					// breaks inside the Base64 text are dropped before decoding.
					if ((byte) S[I] > 32)
					{
						Buf[Idx] = (byte) S[I];
						Idx++;
					}

					I++;
				}
				while (!(I == R));
			}

			SBUtils.__Global.SetLength(ref Buf, Idx);
			Idx = 0;
			// Same two-pass pattern as encoding: this first decode reports the output size in Idx,
			// and the array is sized to it.
			SBEncoding.__Global.Base64Decode(Buf, ref Result,
                ref Idx);
			SBUtils.__Global.SetLength(ref Result, Idx);
			// The second decode does the work; any nonzero return is treated as failure.
			if (SBEncoding.__Global.Base64Decode(Buf, ref Result,
                ref Idx) != 0)
			{
				throw new EElXMLError(sFailedBase64Decode);
			}

			SBUtils.__Global.SetLength(ref Result, Idx);
			return Result;
		}

		public static void AddTextToXMLElement(string Text, TElXMLDOMElement Element)
		{
			TElXMLDOMDocument OwnerDocument;
			int I;
			char Ch;
			TElXMLDOMNode Node;
			// Throws rather than ignoring a null element, unlike GetTextFromXMLElement, which
			// returns empty for null.
			if (Element == null)
			{
				throw new EElXMLError("No XML element available.");
			}

			OwnerDocument = Element.OwnerDocument;
			// Each outer pass emits the run of plain characters up to the next NUL, '<' or '&' as
			// a text node, then that character as an entity reference. For "a<b" this gives text
			// "a", entity "lt", then text "b".
			while ((Text != null ? Text.Length : 0) > 0)
			{
				I = 0;
				while (I < (Text != null ? Text.Length : 0))
				{
					// Only these three characters are split out; '>' and quotes stay inside text
					// nodes.
					Ch = Text[I + 0];
					if (((Ch == '\0') || (Ch == '<') || (Ch == '&')))
					{
						break;
					}

					I++;
				}

				if (I >= (Text != null ? Text.Length : 0))
				{
					Node = OwnerDocument.CreateTextNode(Text);
					Text = string.Empty;
					Element.AppendChild(Node);
				}
				else
				{
					if (I > 0)
					{
						Node = OwnerDocument.CreateTextNode(Text.Substring(0, I));
						Element.AppendChild(Node);
					}

					Ch = Text[I + 0];
					// Drops the consumed plain run and the special character, so the loop
					// continues with the rest.
					Text = Text.Substring(I + 1);
					// The reference is created under a placeholder name and its name set through
					// NodeValue. A NUL becomes the decimal code "0", which the text readers turn
					// back into a character.
					Node = OwnerDocument.CreateEntityReference(" ");
					if (Ch == '<')
					{
						Node.NodeValue = "lt";
					}
					else
						if (Ch == '&')
					{
						Node.NodeValue = "amp";
					}
					else
					{
						Node.NodeValue = SBUtils.__Global.IntToStr((int) Ch);
					}

					Element.AppendChild(Node);
				}
			}
		}

		/// <summary>
		/// Same splitting as AddTextToXMLElement, but each node is inserted before Ref inside
		/// Element instead of appended, keeping the pieces in text order.
		/// </summary>
		public static void InsertTextBeforeXMLElement(string Text, TElXMLDOMElement Element,
            TElXMLDOMNode Ref)
		{
			TElXMLDOMDocument OwnerDocument;
			int I;
			char Ch;
			TElXMLDOMNode Node;
			if (Element == null)
			{
				throw new EElXMLError("No XML element available.");
			}

			OwnerDocument = Element.OwnerDocument;
			while ((Text != null ? Text.Length : 0) > 0)
			{
				I = 0;
				while (I < (Text != null ? Text.Length : 0))
				{
					Ch = Text[I + 0];
					if (((Ch == '\0') || (Ch == '<') || (Ch == '&')))
					{
						break;
					}

					I++;
				}

				if (I >= (Text != null ? Text.Length : 0))
				{
					Node = OwnerDocument.CreateTextNode(Text);
					Text = string.Empty;
					Element.InsertBefore(Node, Ref);
				}
				else
				{
					if (I > 0)
					{
						Node = OwnerDocument.CreateTextNode(Text.Substring(0, I));
						Element.InsertBefore(Node, Ref);
					}

					Ch = Text[I + 0];
					Text = Text.Substring(I + 1);
					Node = OwnerDocument.CreateEntityReference(" ");
					if (Ch == '<')
					{
						Node.NodeValue = "lt";
					}
					else
						if (Ch == '&')
					{
						// Same mapping as AddTextToXMLElement: '<' becomes "lt", '&' becomes
						// "amp", anything else (only NUL reaches here) its decimal code.
						Node.NodeValue = "amp";
					}
					else
					{
						Node.NodeValue = SBUtils.__Global.IntToStr((int) Ch);
					}

					Element.InsertBefore(Node, Ref);
				}
			}
		}

		/// <summary>
		/// Joins direct text and CDATA children with decoded entity references, in child order.
		/// Element children and other node types are silently skipped, and nested text is not read.
		/// </summary>
		public static string GetTextFromXMLElement(TElXMLDOMElement Element)
		{
			string Result;
			string EntityValue;
			TElXMLDOMNode Node;
			string tmpValue;
			Result = string.Empty;
			if (Element == null)
			{
				return Result;
			}

			Node = Element.FirstChild;
			while (Node != null)
			{
				// DOM node types 3 and 4 are text and CDATA sections.
				if (((Node.NodeType == 3) || (Node.NodeType == 4)))
				{
					bool WasSkipped = false;
					// Unloaded character data is loaded only for this read and unloaded again
					// afterwards, so the node is left in the state it was found.
					if (!((Node is TElXMLDOMCharacterData ? Node as TElXMLDOMCharacterData
							: null).Loaded))
					{
						(Node is TElXMLDOMCharacterData ? Node as TElXMLDOMCharacterData : null)
						.ReloadData(7);
						WasSkipped = true;
					}

					Result += (Node is TElXMLDOMCharacterData ? Node as TElXMLDOMCharacterData : null)
					.Data;
					if (WasSkipped)
					{
						(Node is TElXMLDOMCharacterData ? Node as TElXMLDOMCharacterData : null)
						.UnloadData(7);
					}

				}
				else
					if (Node.NodeType == 5)
				{
					tmpValue = Node.NodeValue;
					if (tmpValue == "apos")
					{
						EntityValue = "'";
					}
					else
						if (tmpValue == "amp")
					{
						EntityValue = "&";
					}
					else
						if (tmpValue == "lt")
					{
						EntityValue = "<";
					}
					else
						if (tmpValue == "gt")
					{
						EntityValue = ">";
					}
					else
						if (tmpValue == "quot")
					{
						EntityValue = "\"";
					}
					else
						if (SBUtils.__Global.StrToIntDef(tmpValue, -(1)) >= 0)
					{
						EntityValue = new string((char) SBUtils.__Global.StrToInt(tmpValue),
                            1);
					}
					else
					{
						// Unknown names are kept literally as "&name;" instead of being dropped.
						EntityValue = "&" + tmpValue + ";";
					}

					Result += EntityValue;
				}

				Node = Node.NextSibling;
			}

			return Result;
		}

		/// <summary>
		/// Strict form of GetTextFromXMLElement: a null element throws, and any child other than
		/// text, CDATA, entity reference or comment throws "Invalid XML element.".
		/// </summary>
		public static string GetStrictTextFromXMLElement(TElXMLDOMElement Element)
		{
			string Result;
			TElXMLDOMNode Node;
			string EntityValue;
			Result = string.Empty;
			if (Element == null)
			{
				throw new EElXMLError("No XML element available.");
			}

			Node = Element.FirstChild;
			while (Node != null)
			{
				// Text and CDATA are read with the same load-and-unload handling as
				// GetTextFromXMLElement.
				if (((Node.NodeType == 3) || (Node.NodeType == 4)))
				{
					bool WasSkipped = false;
					if (!((Node is TElXMLDOMCharacterData ? Node as TElXMLDOMCharacterData
							: null).Loaded))
					{
						(Node is TElXMLDOMCharacterData ? Node as TElXMLDOMCharacterData : null)
						.ReloadData(7);
						WasSkipped = true;
					}

					Result += (Node is TElXMLDOMCharacterData ? Node as TElXMLDOMCharacterData
							: null)
					.Data;
					if (WasSkipped)
					{
						(Node is TElXMLDOMCharacterData ? Node as TElXMLDOMCharacterData : null)
						.UnloadData(7);
					}

				}
				else
					if (Node.NodeType == 5)
				{
					string tmpValue = Node.NodeValue;
					if (tmpValue == "apos")
					{
						EntityValue = "'";
					}
					else
						if (tmpValue == "amp")
					{
						EntityValue = "&";
					}
					else
						if (tmpValue == "lt")
					{
						EntityValue = "<";
					}
					else
						if (tmpValue == "gt")
					{
						EntityValue = ">";
					}
					else
						if (tmpValue == "quot")
					{
						EntityValue = "\"";
					}
					else
						if (SBUtils.__Global.StrToIntDef(tmpValue, -(1)) >= 0)
					{
						EntityValue = new string((char) SBUtils.__Global.StrToInt(tmpValue),
                            1);
					}
					else
					{
						EntityValue = "&" + tmpValue + ";";
					}

					Result += EntityValue;
				}
				else
					if (Node.NodeType != 8)
				{
					throw new EElXMLError("Invalid XML element.");
				}

				Node = Node.NextSibling;
			}

			return Result;
		}

		/// <summary>
		/// Returns the first direct child element whose local name matches exactly, ignoring
		/// namespaces, or null if none matches or Element is null.
		/// </summary>
		public static TElXMLDOMElement FindChildElementByLocalName(TElXMLDOMElement Element,
            string LocalName)
		{
			TElXMLDOMElement Result;
			TElXMLDOMNode Node;
			Result = null;
			if (Element == null)
			{
				return Result;
			}

			Node = Element.FirstChild;
			while (Node != null)
			{
				// Type 1 is an element node.
				if ((Node.NodeType == 1) && (Node.LocalName == LocalName))
				{
					Result = Node as TElXMLDOMElement;
					break;
				}

				Node = Node.NextSibling;
			}

			return Result;
		}

		public static TElXMLDOMElement FindChildElement(TElXMLDOMElement Element, string Name,
            string NamespaceURI, string DefaultPrefix)
		{
			TElXMLDOMElement Result;
			string CurURI;
			string LowName;
			TElXMLDOMNode Node;
			bool B;
			Result = null;
			if (Element == null)
			{
				return Result;
			}

			// Resolved once for the parent and used only in the fallback test below.
			CurURI = Element.GetCurrentNSURI(DefaultPrefix);
			// Local names are compared case-insensitively, so "signature" finds a "Signature"
			// child.
			LowName = SBUtils.__Global.LowerCase(Name);
			Node = Element.FirstChild;
			while (Node != null)
			{
				if (((Node.NodeType == 1) && (SBUtils.__Global.LowerCase(Node.LocalName) ==
                            LowName)))
				{
					if (Node.NamespaceURI == NamespaceURI)
					{
						B = true;
					}
					else
					{
						// If the namespace differs, the child still matches when the parent has no
						// namespace for DefaultPrefix and the child uses DefaultPrefix as its
						// prefix.
						B = ((CurURI != null ? CurURI.Length : 0) == 0) && (Node.Prefix ==
                                DefaultPrefix);
					}

				}
				else
				{
					B = false;
				}

				if (B)
				{
					Result = Node as TElXMLDOMElement;
					break;
				}

				Node = Node.NextSibling;
			}

			return Result;
		}

		/// <summary>
		/// Looks for an element whose Id, id or ID attribute equals ID, checking the root first and
		/// then its descendants depth-first. Null root or empty ID gives null.
		/// </summary>
		public static TElXMLDOMElement FindElementById(TElXMLDOMElement RootElement, string ID)
		{
			TElXMLDOMElement Result;
			if ((RootElement == null) || ((ID != null ? ID.Length : 0) == 0))
			{
				Result = null;
				return Result;
			}

			if (((RootElement["Id"] == ID) || (RootElement["id"] == ID) || (RootElement["ID"]
                     == ID)))
			{
				Result = RootElement;
			}
			else
			{
				Result = FindNodeById(RootElement, ID) as TElXMLDOMElement;
			}

			return Result;
		}

		/// <summary>
		/// Namespace-aware variant: the Id-named attribute must also be in NamespaceURI, or
		/// NamespaceURI is "*" to accept any. It does no null or empty checks before reading the
		/// root's attributes.
		/// </summary>
		public static TElXMLDOMElement FindElementById(TElXMLDOMElement RootElement, string ID,
            string NamespaceURI)
		{
			TElXMLDOMElement Result;
			if (HasIdAttribute(RootElement, NamespaceURI, ID))
			{
				Result = RootElement;
			}
			else
			{
				Result = FindNodeByIdNS(RootElement, NamespaceURI, ID) as TElXMLDOMElement;
			}

			return Result;
		}

		/// <summary>
		/// Matches on exact local name and namespace URI, root first, then descendants depth-first.
		/// RootElement must not be null.
		/// </summary>
		public static TElXMLDOMElement FindElementByName(TElXMLDOMElement RootElement, string
            Name, string NamespaceURI)
		{
			TElXMLDOMElement Result;
			if ((RootElement.LocalName == Name) && (RootElement.NamespaceURI == NamespaceURI))
			{
				Result = RootElement;
			}
			else
			{
				Result = FindNodeByName(RootElement, Name, NamespaceURI) as TElXMLDOMElement;
			}

			return Result;
		}

		/// <summary>
		/// For "#foo" returns "foo"; empty input gives an empty result, and input without a leading
		/// '#' throws.
		/// </summary>
		public static string ExtractIdFromLocalURI(string URI)
		{
			string Result;
			int I;
			Result = string.Empty;
			if ((URI != null ? URI.Length : 0) == 0)
			{
				return Result;
			}

			if (URI[0] != '#')
			{
				throw new EElXMLError(sFailedIdExtract);
			}

			Result = URI.Substring(1);
			// XPointer form: "#xpointer(id('foo'))" leaves "xpointer(id('foo'))". Taking from
			// index 12, the length of "xpointer(id(", up to the first ')' gives "'foo'", and
			// stripping quotes gives "foo".
			if (Result.IndexOf("xpointer(id(") == 0)
			{
				I = Result.IndexOf(')');
				Result = Result.Substring(12, I - 12);
				if ((Result != null ? Result.Length : 0) == 0)
				{
					// "#xpointer(id())" leaves nothing between the parentheses and throws with an
					// empty message.
					throw new EElXMLError(string.Empty);
				}

				Result = Result.Replace("'", "");
				Result = Result.Replace("\"", "");
			}

			return Result;
		}

		public static string GetElementId(TElXMLDOMElement Element)
		{
			string Result;
			// Tries Id, then ID, then id, and returns the first non-empty value. It may be empty
			// or null if none is set.
			Result = Element["Id"];
			if ((Result != null ? Result.Length : 0) == 0)
			{
				Result = Element["ID"];
				if ((Result != null ? Result.Length : 0) == 0)
				{
					Result = Element["id"];
				}

			}

			return Result;
		}

		public static string GetElementURI(TElXMLDOMElement Element)
		{
			string Result = null;
			TElXMLNamespaceMap NSMap;
			TElXMLDOMNode Node;
			string ID;
			// The document element gets an empty URI, meaning the whole document.
			if ((Element.ParentNode is TElXMLDOMDocument))
			{
				Result = string.Empty;
				return Result;
			}

			ID = GetElementId(Element);
			// An element with its own Id attribute is addressed as "#" plus that Id.
			if ((ID != null ? ID.Length : 0) > 0)
			{
				Result = "#" + ID;
				return Result;
			}

			NSMap = new TElXMLNamespaceMap();
			try
			{
				Node = Element.ParentNode;
				while (Node is TElXMLDOMElement)
				{
					ID = GetElementId(Node as TElXMLDOMElement);
					Node = Node.ParentNode;
				}

			}
			finally
			{
				object dummy = NSMap;
				SBUtils.__Global.FreeAndNil(ref dummy);
				NSMap = dummy as TElXMLNamespaceMap;
			}

			return Result;
		}

		/// <summary>
		/// Maps the numeric canonicalization codes 1 to 7 to their URIs, using each definition's
		/// DefaultVersion except code 5, which is a fixed literal. Any other code throws
		/// EElXMLSecurityError.
		/// </summary>
		public static string CanonicalizationMethodToURI(short ACanonicalizationMethod)
		{
			string Result;
			switch(ACanonicalizationMethod)
			{
				case 1:
				{
					Result = SBXMLDefs.__Global.xmlCanonicalization.DefaultVersion;
					break;
				}

				case 2:
				{
					Result = SBXMLDefs.__Global.xmlCanonicalizationWithComments.DefaultVersion;
					break;
				}

				case 6:
				{
					Result = SBXMLDefs.__Global.xmlCanonicalization_v1_1.DefaultVersion;
					break;
				}

				case 7:
				{
					Result = SBXMLDefs.__Global.xmlCanonicalizationWithComments_v1_1.DefaultVersion;
					break;
				}

				case 5:
				{
					Result = "http://www.w3.org/2000/09/xmldsig#minimal";
					break;
				}

				case 3:
				{
					Result = SBXMLDefs.__Global.xmlCanonicalizationExcl.DefaultVersion;
					break;
				}

				case 4:
				{
					Result = SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.DefaultVersion;
					break;
				}

				default:
					throw new EElXMLSecurityError(sBadCanonicalizationMethod);
			}

			return Result;
		}

		public static short URIToCanonicalizationMethod(string AURI)
		{
			short Result;
			// Reverse of CanonicalizationMethodToURI, except that an empty or null URI also maps
			// to code 1.
			if (((AURI != null ? AURI.Length : 0) == 0) || SBXMLDefs.__Global.xmlCanonicalization.IsEqual(AURI))
			{
				Result = 1;
			}
			else
				if (SBXMLDefs.__Global.xmlCanonicalizationWithComments.IsEqual(AURI))
			{
				Result = 2;
			}
			else
				if (SBXMLDefs.__Global.xmlCanonicalization_v1_1.IsEqual(AURI))
			{
				Result = 6;
			}
			else
				if (SBXMLDefs.__Global.xmlCanonicalizationWithComments_v1_1.IsEqual(AURI))
			{
				Result = 7;
			}
			else
				if (AURI == "http://www.w3.org/2000/09/xmldsig#minimal")
			{
				Result = 5;
			}
			else
				if (SBXMLDefs.__Global.xmlCanonicalizationExcl.IsEqual(AURI))
			{
				Result = 3;
			}
			else
				if (SBXMLDefs.__Global.xmlCanonicalizationExclWithComments.IsEqual(AURI))
			{
				Result = 4;
			}
			else
			{
				throw new EElXMLSecurityError(sBadCanonicalizationMethod);
			}

			return Result;
		}

		/// <summary>
		/// Prefixes is a space-separated list; each prefix gets an xmlns:prefix attribute set to
		/// NamespaceURI, and the token "#default" sets plain xmlns. For "ds #default" both xmlns:ds
		/// and xmlns are written.
		/// </summary>
		public static void AddPrefixes(TElXMLDOMElement Element, string Prefixes, string
            NamespaceURI)
		{
			int I;
			string P;
			string s = Prefixes;
			while ((s != null ? s.Length : 0) > 0)
			{
				I = 0;
				// Finds the end of the current token: the first space or the end of the string.
				while ((I <= ((s != null ? s.Length : 0) - 1)) && (s[I] != ' '))
				{
					I++;
				}

				P = s.Substring(0, I - 0).Trim();
				if (I < (s != null ? s.Length : 0))
				{
					// Keeps everything after the space and trims it, so runs of spaces do not
					// produce extra tokens.
					s = s.Substring(I - 0 + 1, ((s != null ? s.Length : 0) - 1) - I).Trim();
				}
				else
				{
					s = string.Empty;
				}

				// A leading space on the first token yields an empty prefix, which is skipped.
				if ((P != null ? P.Length : 0) == 0)
				{
					continue;
				}

				if (P == "#default")
				{
					Element.SetAttributeNS(string.Empty, "xmlns", NamespaceURI);
				}
				else
				{
					Element.SetAttributeNS(string.Empty, "xmlns:" + P, NamespaceURI);
				}

			}
		}

		/// <summary>
		/// Always writes full date, time and milliseconds with a "Z" suffix, without converting
		/// Value. For 2021-03-07 04:05:06.009 the result is "2021-03-07T04:05:06.009Z".
		/// </summary>
		public static string DateTimeToXMLString(System.DateTime Value)
		{
			string Result;
			ushort Yr;
			ushort Mo;
			ushort Dy;
			string S1;
			string S2;
			string S3;
			Yr = (ushort) Value.Year;
			Mo = (ushort) Value.Month;
			Dy = (ushort) Value.Day;
			Mo %= 100;
			Dy %= 100;
			S1 = Yr.ToString();
			S2 = Mo.ToString();
			S3 = Dy.ToString();
			// The year is left-padded to four digits, and month, day, hour, minute and second to
			// two.
			while ((S1 != null ? S1.Length : 0) < 4)
			{
				S1 = "0" + S1;
			}

			if ((S2 != null ? S2.Length : 0) == 1)
			{
				S2 = "0" + S2;
			}

			if ((S3 != null ? S3.Length : 0) == 1)
			{
				S3 = "0" + S3;
			}

			Result = S1 + "-" + S2 + "-" + S3;
			S1 = Value.Hour.ToString();
			S2 = Value.Minute.ToString();
			S3 = Value.Second.ToString();
			string sMsec = Value.Millisecond.ToString();
			if ((S1 != null ? S1.Length : 0) == 1)
			{
				S1 = "0" + S1;
			}

			if ((S2 != null ? S2.Length : 0) == 1)
			{
				S2 = "0" + S2;
			}

			if ((S3 != null ? S3.Length : 0) == 1)
			{
				S3 = "0" + S3;
			}

			// Milliseconds are left-padded to three digits, so 9 becomes "009".
			while ((sMsec != null ? sMsec.Length : 0) < 3)
			{
				sMsec = "0" + sMsec;
			}

			Result += "T" + S1 + ":" + S2 + ":" + S3 + "." + sMsec + "Z";
			return Result;
		}

		/// <summary>
		/// Same as the three-argument form with offset 0, so any format that includes time ends in
		/// "Z".
		/// </summary>
		public static string DateTimeToXMLString(System.DateTime Value,
            TSBXMLDateTimeFormat Format)
		{
			string Result;
			Result = DateTimeToXMLString(Value, Format, 0);
			return Result;
		}

		/// <summary>
		/// Builds the output from the largest unit down and returns early once Format is satisfied:
		/// year, year-month, full date, then the time variants.
		/// </summary>
		public static string DateTimeToXMLString(System.DateTime Value,
            TSBXMLDateTimeFormat Format, int TimeZoneOffset)
		{
			string Result;
			ushort Yr;
			ushort Mo;
			ushort Dy;
			string S1;
			string S2;
			string S3;
			Yr = (ushort) Value.Year;
			Mo = (ushort) Value.Month;
			Dy = (ushort) Value.Day;
			Mo %= 100;
			Dy %= 100;
			S1 = Yr.ToString();
			S2 = Mo.ToString();
			S3 = Dy.ToString();
			while ((S1 != null ? S1.Length : 0) < 4)
			{
				S1 = "0" + S1;
			}

			if ((S2 != null ? S2.Length : 0) == 1)
			{
				S2 = "0" + S2;
			}

			if ((S3 != null ? S3.Length : 0) == 1)
			{
				S3 = "0" + S3;
			}

			if (Format == TSBXMLDateTimeFormat.xdfYear)
			{
				Result = S1;
				return Result;
			}

			if (Format == TSBXMLDateTimeFormat.xdfYearMonth)
			{
				Result = S1 + "-" + S2;
				return Result;
			}

			Result = S1 + "-" + S2 + "-" + S3;
			if (Format == TSBXMLDateTimeFormat.xdfFullDate)
			{
				return Result;
			}

			// TimeZoneOffset is in minutes and only sets the suffix; Value itself is never shifted
			// by it.
			string TimeZone;
			if (TimeZoneOffset == 0)
			{
				TimeZone = "Z";
			}
			else
				if (TimeZoneOffset == SB_XML_DATETIME_SKIP_TIMEZONE)
			{
				TimeZone = string.Empty;
			}
			else
			{
				// Example: -330 gives "-", then 330 / 60 % 24 = 5 and 330 % 60 = 30, so the suffix
				// is "-05:30".
				if (TimeZoneOffset < 0)
				{
					TimeZone = "-";
					TimeZoneOffset = -TimeZoneOffset;
				}
				else
				{
					TimeZone = "+";
				}

				S1 = SBUtils.__Global.IntToStr((TimeZoneOffset / 60) % 24);
				S2 = SBUtils.__Global.IntToStr(TimeZoneOffset % 60);
				if ((S1 != null ? S1.Length : 0) == 1)
				{
					S1 = "0" + S1;
				}

				if ((S2 != null ? S2.Length : 0) == 1)
				{
					S2 = "0" + S2;
				}

				TimeZone += S1 + ":" + S2;
			}

			S1 = Value.Hour.ToString();
			S2 = Value.Minute.ToString();
			S3 = Value.Second.ToString();
			string sMsec = Value.Millisecond.ToString();
			if ((S1 != null ? S1.Length : 0) == 1)
			{
				S1 = "0" + S1;
			}

			if ((S2 != null ? S2.Length : 0) == 1)
			{
				S2 = "0" + S2;
			}

			if ((S3 != null ? S3.Length : 0) == 1)
			{
				S3 = "0" + S3;
			}

			while ((sMsec != null ? sMsec.Length : 0) < 3)
			{
				sMsec = "0" + sMsec;
			}

			if (Format == TSBXMLDateTimeFormat.xdfDateHoursMinutes)
			{
				Result = Result + "T" + S1 + ":" + S2 + TimeZone;
				return Result;
			}

			if (Format == TSBXMLDateTimeFormat.xdfDateTimeWithSeconds)
			{
				Result = Result + "T" + S1 + ":" + S2 + ":" + S3 + TimeZone;
				return Result;
			}

			// For the second-fraction format, the three-digit millisecond text goes through
			// Copy(sMsec, 1, 1) before it is written.
			if (Format == TSBXMLDateTimeFormat.xdfDateTimeWithSecondFraction)
			{
				sMsec = SBUtils.__Global.Copy(sMsec, 1, 1);
			}

			Result = Result + "T" + S1 + ":" + S2 + ":" + S3 + "." + sMsec + TimeZone;
			return Result;
		}

		/// <summary>
		/// Parses "YYYY-MM-DDThh:mm:ss[.fff][Z|+hh:mm|-hh:mm]" by repeatedly scanning to the next
		/// separator and converting the piece before it. Empty or null input returns
		/// DateTime.MinValue.
		/// </summary>
		public static System.DateTime XMLStringToDateTime(string Value)
		{
			System.DateTime Result;
			ushort Day;
			ushort Month;
			ushort Year;
			ushort Hour;
			ushort Min;
			ushort Sec;
			ushort MSec;
			string S;
			string MSecStr;
			int I;
			bool Pos;
			if ((Value != null ? Value.Length : 0) == 0)
			{
				Result = System.DateTime.MinValue;
				return Result;
			}

			// Each scan starts at index 1, so a field is at least one character long. The piece
			// before the separator is converted, and the rest after it becomes the new S.
			I = 1;
			while ((I < (Value != null ? Value.Length : 0)) && (Value[I] != '-'))
			{
				I++;
			}

			I++;
			Year = Convert.ToUInt16(Value.Substring(0, I - 1));
			S = Value.Substring(I, (Value != null ? Value.Length : 0) - I);
			I = 1;
			while ((I < (S != null ? S.Length : 0)) && (S[I] != '-'))
			{
				I++;
			}

			I++;
			Month = Convert.ToUInt16(S.Substring(0, I - 1));
			S = S.Substring(I, (S != null ? S.Length : 0) - I);
			I = 1;
			while ((I < (S != null ? S.Length : 0)) && (S[I] != 'T'))
			{
				I++;
			}

			I++;
			Day = Convert.ToUInt16(S.Substring(0, I - 1));
			S = S.Substring(I, (S != null ? S.Length : 0) - I);
			I = 1;
			while ((I < (S != null ? S.Length : 0)) && (S[I] != ':'))
			{
				I++;
			}

			I++;
			Hour = Convert.ToUInt16(S.Substring(0, I - 1));
			S = S.Substring(I, (S != null ? S.Length : 0) - I);
			I = 1;
			while ((I < (S != null ? S.Length : 0)) && (S[I] != ':'))
			{
				I++;
			}

			I++;
			Min = Convert.ToUInt16(S.Substring(0, I - 1));
			S = S.Substring(I, (S != null ? S.Length : 0) - I);
			I = 1;
			// Seconds end at a zone marker or a fraction separator ('.' or ','), which is kept at
			// the start of S for the next step.
			while ((I < (S != null ? S.Length : 0)) && (((S[I] != 'Z') && (S[I] != '+')) &&
                        ((S[I] != '-') && (S[I] != '.')) && (S[I] != ',')))
			{
				I++;
			}

			I++;
			Sec = Convert.ToUInt16(S.Substring(0, I - 1));
			S = S.Substring(I - 1, (S != null ? S.Length : 0) - I + 1);
			MSec = 0;
			// Fraction digits are right-padded or cut to three, so ".5" becomes 500 ms and
			// ".12345" becomes 123 ms.
			if (((S != null ? S.Length : 0) > 0) && ((S[0] == '.') || (S[0] == ',')))
			{
				I = 1;
				while ((I < (S != null ? S.Length : 0)) && (((S[I] != 'Z') && (S[I] != '+')) &&
                            ((S[I] != '-') && (S[I] != '.')) && (S[I] != ',')))
				{
					I++;
				}

				I++;
				MSecStr = S.Substring(1, I - 2);
				S = S.Substring(I - 1, (S != null ? S.Length : 0) - I + 1);
				while ((MSecStr != null ? MSecStr.Length : 0) < 3)
				{
					MSecStr += "0";
				}

				if ((MSecStr != null ? MSecStr.Length : 0) > 3)
				{
					MSecStr = MSecStr.Substring(0, 3);
				}

				MSec = Convert.ToUInt16(MSecStr);
			}

			Result = new System.DateTime(Year, Month, Day, Hour, Min, Sec, (int) (MSec));
			// With no suffix or "Z", the time is returned exactly as written.
			if ((((S != null ? S.Length : 0) == 0) || (S[0] == 'Z')))
			{
				return Result;
			}

			// The offset is removed to give UTC: "+02:00" subtracts two hours and "-" adds.
			// "2020-05-01T10:30:00.5+02:00" yields 08:30:00.500.
			Pos = S[0] == '+';
			I = 2;
			while ((I < (S != null ? S.Length : 0)) && (S[I] != ':'))
			{
				I++;
			}

			I++;
			// Offset hours are taken between the sign and the colon, and minutes from after the
			// colon to the end.
			Hour = Convert.ToUInt16(S.Substring(1, I - 2));
			Min = Convert.ToUInt16(S.Substring(I, (S != null ? S.Length : 0) - I));
			if (Pos)
			{
				Result = Result - new System.TimeSpan(Hour, Min, 0);
			}
			else
			{
				Result = Result + new System.TimeSpan(Hour, Min, 0);
			}

			return Result;
		}

		/// <summary>
		/// Returns a readable pattern for Format. Full date-time and second-fraction formats share
		/// the same text, and any other value throws.
		/// </summary>
		public static string DateTimeFormatToString(TSBXMLDateTimeFormat Format)
		{
			string Result;
			if (((Format == TSBXMLDateTimeFormat.xdfFullDateTime) || (Format ==
                        TSBXMLDateTimeFormat.xdfDateTimeWithSecondFraction)))
			{
				Result = "YYYY-MM-DDThh:mm:ss.sTZD";
			}
			else
				if (Format == TSBXMLDateTimeFormat.xdfFullDate)
			{
				Result = "YYYY-MM-DD";
			}
			else
				if (Format == TSBXMLDateTimeFormat.xdfYear)
			{
				Result = "YYYY";
			}
			else
				if (Format == TSBXMLDateTimeFormat.xdfYearMonth)
			{
				Result = "YYYY-MM";
			}
			else
				if (Format == TSBXMLDateTimeFormat.xdfDateHoursMinutes)
			{
				Result = "YYYY-MM-DDThh:mmTZD";
			}
			else
				if (Format == TSBXMLDateTimeFormat.xdfDateTimeWithSeconds)
			{
				Result = "YYYY-MM-DDThh:mm:ssTZD";
			}
			else
			{
				throw new EElXMLError("Unsupported date time format");
			}

			return Result;
		}

		/// <summary>
		/// Depth-first, document-order search below Element, not including Element itself. Each
		/// element is tested for an Id, id or ID attribute equal to ID before its own children are
		/// searched.
		/// </summary>
		private static TElXMLDOMNode FindNodeById(TElXMLDOMNode Element, string ID)
		{
			TElXMLDOMNode Result;
			TElXMLDOMNode Node;
			Result = null;
			Node = Element.FirstChild;
			while (Node != null)
			{
				if (Node.NodeType == 1)
				{
					if (((Node as TElXMLDOMElement)["Id"] == ID) || ((Node as
                                TElXMLDOMElement)["id"] == ID) || ((Node as TElXMLDOMElement)["ID"]
                                == ID))
					{
						Result = Node;
						return Result;
					}

					Result = FindNodeById(Node, ID);
					if (Result != null)
					{
						return Result;
					}

				}

				Node = Node.NextSibling;
			}

			return Result;
		}

		/// <summary>
		/// Scans all attributes and returns true at the first attribute named Id, ID or id whose
		/// namespace fits and whose value equals ID. A matching name with a different value does
		/// not stop the scan.
		/// </summary>
		private static bool HasIdAttribute(TElXMLDOMElement Element, string NamespaceURI, string ID)
		{
			bool Result;
			int I;
			TElXMLDOMNode Attr;
			Result = false;
			I = 0;
			while (I <= (Element.Attributes.Count - 1))
			{
				Attr = Element.Attributes[I];
				// Type 2 is an attribute node; a NamespaceURI of "*" accepts any attribute
				// namespace.
				if (((Attr.NodeType == 2) && ((Attr.LocalName == "Id") || (Attr.LocalName ==
                                "ID") || (Attr.LocalName == "id")) && ((Attr.NamespaceURI ==
                                NamespaceURI) || (NamespaceURI == "*"))))
				{
					Result = Attr.NodeValue == ID;
					if (Result)
					{
						return Result;
					}

				}

				I++;
			}

			return Result;
		}

		/// <summary>
		/// Same depth-first walk as FindNodeById, but each element is tested with HasIdAttribute so
		/// the attribute's namespace is checked.
		/// </summary>
		private static TElXMLDOMNode FindNodeByIdNS(TElXMLDOMNode Element, string NamespaceURI, string
            ID)
		{
			TElXMLDOMNode Result;
			TElXMLDOMNode Node;
			Result = null;
			Node = Element.FirstChild;
			while (Node != null)
			{
				if (Node.NodeType == 1)
				{
					if (HasIdAttribute(Node as TElXMLDOMElement, NamespaceURI, ID))
					{
						Result = Node;
						return Result;
					}

					Result = FindNodeByIdNS(Node, NamespaceURI, ID);
					if (Result != null)
					{
						return Result;
					}

				}

				Node = Node.NextSibling;
			}

			return Result;
		}

		/// <summary>
		/// Same depth-first walk, matching an element by exact local name and namespace URI. The
		/// first match in document order wins.
		/// </summary>
		private static TElXMLDOMNode FindNodeByName(TElXMLDOMNode Element, string Name, string
            NamespaceURI)
		{
			TElXMLDOMNode Result;
			TElXMLDOMNode Node;
			Result = null;
			Node = Element.FirstChild;
			while (Node != null)
			{
				if (Node.NodeType == 1)
				{
					if ((Node.LocalName == Name) && (Node.NamespaceURI == NamespaceURI))
					{
						Result = Node;
						return Result;
					}

					Result = FindNodeByName(Node, Name, NamespaceURI);
					if (Result != null)
					{
						return Result;
					}

				}

				Node = Node.NextSibling;
			}

			return Result;
		}
	}
}
