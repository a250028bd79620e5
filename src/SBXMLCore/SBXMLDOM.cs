/*
 * A minimal XML DOM. A named node map, built on ArrayList, holds attributes and finds them by node
 * name or by namespace and local name. A character-data base class reads and writes text through
 * the document's shared parser. An attribute class parses a name="value" pair into child text and
 * entity-reference nodes. Parsing records each node's start (fPosInStream) and length
 * (fLenInStream) in the stream, so a node can drop its value and later seek back and re-read it.
 * fLoaded tracks whether the value is currently in memory.
 */
using System;
using System.Security.Cryptography;
using System.Collections;

using SBUtils;

namespace SBXMLCore
{
	// Represents a collection of attributes that can be accessed by name or index.
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLDOMNamedNodeMap : ArrayList
	{
		/// <summary>
		/// Nodes added through SetNamedItem or SetNamedItemNS must belong to this same document,
		/// compared by reference.
		/// </summary>
		protected internal TElXMLDOMDocument fOwnerDocument;
		protected internal TElXMLDOMNode fOwnerNode;

		protected internal TElXMLDOMNamedNodeMap(TElXMLDOMDocument aOwnerDoc, TElXMLDOMNode aOwner)
		{
			fOwnerDocument = aOwnerDoc;
			fOwnerNode = aOwner;
		}

		protected internal TElXMLDOMNode GetItem(int index)
		{
			// The 'as' cast yields null rather than throwing when an entry is not a TElXMLDOMNode.
			return base[index] as TElXMLDOMNode;
		}

		protected internal void SetItem(int index, TElXMLDOMNode aItem)
		{
			base[index] = aItem;
		}

		protected internal int GetLength()
		{
			return Count;
		}

		// Name is NodeName
		public TElXMLDOMNode GetNamedItem(string Name) 
		{
			TElXMLDOMNode result = null;

			// Linear scan with a 1-based counter; the loop runs while i differs from Count+1, so
			// an empty map skips it and returns null. The first entry whose NodeName equals Name
			// wins.
			int upper = Count;
			int i = 1;
			if (i <= upper)
			{
				upper++;
				do
				{
					if (this[i-1].NodeName == Name)
					{
						result = this[i-1];
						break;
					}
					i++;
				}
				while (i != upper);
			}

			return result;
		}

		// arg.NodeName is NodeName
		public TElXMLDOMNode SetNamedItem(TElXMLDOMNode arg) 
		{
			// The attribute is claimed by this map before the name search, so both the replace and
			// append paths leave it owned here. An attribute that already has an owning map is
			// rejected.
			if (!(object.ReferenceEquals(arg.fOwnerDocument, fOwnerDocument)))
			{
				throw (new EXMLDOMWrongDocument("NamedNodeMap.SetNamedItem"));
			}
			if (arg.NodeType == 2)
			{
				if ((arg as TElXMLDOMAttr).fAttrOwner != null)
				{
					throw (new EXMLDOMInUseAttribute("NamedNodeMap.SetNamedItem"));
				}
				(arg as TElXMLDOMAttr).fAttrOwner = this;
			}
			// An entry with the same NodeName is replaced in place. The new node takes its index,
			// the old node's fRelativeIndex drops to 0, and the old node is returned.
			int upper = Count;
			int i = 1;
			if (i <= upper)
			{
				upper++;
				do
				{
					if (this[i-1].NodeName == arg.NodeName)
					{
						TElXMLDOMNode result = this[i-1];
						this[i-1] = arg;
						arg.fRelativeIndex = i-1;
						result.fRelativeIndex = 0;
						return result;
					}
					i++;
				}
				while (i != upper);
			}
			// Count is read before Add, so fRelativeIndex equals the new slot; with two entries
			// the new one gets 2.
			arg.fRelativeIndex = Count;
			Add(arg);
			return null;
		}

		/// <summary>
		/// Removes only the first match and detaches it by clearing fParentNode. Unlike the
		/// lookups, a missing name throws EXMLDOMNotFound rather than returning null.
		/// </summary>
		public TElXMLDOMNode RemoveNamedItem(string Name)
		{
			int upper = Count;
			int i = 1;
			if (i <= upper)
			{
				upper++;
				do
				{
					if (this[i-1].NodeName == Name)
					{
						TElXMLDOMNode result = this[i-1];
						RemoveAt(i-1);
						result.fParentNode = null;
						return result;
					}
					i++;
				}
				while (i != upper);
			}
			throw (new EXMLDOMNotFound("NamedNodeMap.RemoveNamedItem"));
		}

		public TElXMLDOMNode GetNamedItemNS(string aNSURI, string aName) 
		{
			TElXMLDOMNode result = null;

			int upper = Count;
			int i = 1;
			if (i <= upper)
			{
				upper++;
				do
				{
					// Matching reads the fNamespaceURI field directly; both it and the local name
					// must be equal.
					if ((this[i-1].fNamespaceURI == aNSURI) && (this[i-1].LocalName == aName))
					{
						result = this[i-1];
						break;
					}
					i++;
				}
				while (i != upper);
			}

			return result;
		}

		// arg.namespaceURI is namespace
		// arg.nodeName is localname
		public TElXMLDOMNode SetNamedItemNS(TElXMLDOMNode arg) 
		{
			if (!(object.ReferenceEquals(arg.fOwnerDocument, fOwnerDocument)))
			{
				throw (new EXMLDOMWrongDocument("NamedNodeMap.SetNamedItemNS"));
			}
			if ( arg.NodeType == 2)
			{
				if ((arg as TElXMLDOMAttr).fAttrOwner != null)
				{
					throw (new EXMLDOMInUseAttribute("NamedNodeMap.SetNamedItemNS"));
				}
				(arg as TElXMLDOMAttr).fAttrOwner = this;
			}
			// This loop is 0-based, with upper raised to Count, so it visits indexes 0 to Count-1.
			int upper = Count-1;
			int i = 0;
			if (i <= upper)
			{
				upper++;
				do
				{
					// An entry matches on local name plus either the same non-empty namespace or
					// the same prefix. Example: existing a:x in namespace "u" is replaced by b:x
					// in "u". If arg has an empty namespace, only equal prefixes match.
					bool sameNamespace = (this[i].fNamespaceURI == arg.fNamespaceURI) && (arg.fNamespaceURI != null) && (arg.fNamespaceURI.Length > 0);
					if ((sameNamespace || (this[i].Prefix == arg.Prefix)) && (this[i].LocalName == arg.LocalName))
					{
						TElXMLDOMNode result = this[i];
						this[i] = arg;
						arg.fRelativeIndex = i;
						result.fRelativeIndex = 0;
						return result;
					}
					i++;
				}
				while (i != upper);
			}
			arg.fRelativeIndex = Count;
			Add(arg);
			return null;
		}

		/// <summary>
		/// Matches on the NamespaceURI property and LocalName, and throws EXMLDOMNotFound when
		/// nothing matches.
		/// </summary>
		public TElXMLDOMNode RemoveNamedItemNS(string aNSURI, string aName) 
		{
			int upper = Count;
			int i = 1;
			if (i <= upper)
			{
				upper++;
				do
				{
					if ((this[i-1].NamespaceURI == aNSURI) && (this[i-1].LocalName == aName))
					{
						TElXMLDOMNode result = this[i-1];
						RemoveAt(i-1);
						result.fParentNode = null;
						return result;
					}
					i++;
				}
				while (i != upper);
			}
			throw (new EXMLDOMNotFound("NamedNodeMap.RemoveNamedItemNS"));
		}

		// indexer
		public TElXMLDOMNode this[int index]
		{
			get
			{
				return GetItem(index);
			}
			set 
			{
				SetItem(index, value);
			}
		}
		
		public TElXMLDOMNode get_ItemDefault(int index)
		{
			return GetItem(index);
		}

		public void set_ItemDefault(int index, TElXMLDOMNode value)
		{
			SetItem(index, value);
		}
		

		public int Length 
		{
			get
			{
				return GetLength();
			}
		}
	}

	
	// 
	// Base class for all the character data types such as Text, Comment, and CDATASection.
	// 
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLDOMCharacterData : TElXMLDOMNode {
		/// <summary>
		/// Bit mask tested by UnloadData. The value is dropped only when every bit of fModeType is
		/// present in DataToUnload.
		/// </summary>
		protected internal short fModeType;
		protected internal override bool ParseFromStream(short Mode, bool aReload)
		{
			bool result = false;
			// Bit 4 of Mode means the value should be loaded. A reload without it has nothing to
			// do and reports success. A reload seeks back to the recorded start, and NextChar
			// primes the parser's current character.
			if (aReload)
			{
				if ((Mode & 4) != 4)
				{
					result = true;
					return result;
				}
				Parser().sPos = fPosInStream;
				Parser().NextChar();
			}
			else
			{
				// On a first pass the node's start in the stream is recorded for later reloads.
				fPosInStream = (int) Parser().LastPos;
			}
			if ((Mode & 4) == 4)
			{
				string s;
				// Inside an attribute the text ends at the attribute's own quote character;
				// elsewhere it stops at the isXMLref terminator. Any quote other than " or '
				// throws.
				if ((fParentNode != null) && ((fParentNode) is TElXMLDOMAttr))
				{
					if ((fParentNode as TElXMLDOMAttr).Quote == '"')
					{
						s = Parser().GetUntil(new TElXMLValidationFunc(__Global.isXMLattr1));
					}
					else
					{
						if ((fParentNode as TElXMLDOMAttr).Quote == '\'')
						{
							s = Parser().GetUntil(new TElXMLValidationFunc(__Global.isXMLattr2));
						}
						else
						{
							throw (new EXMLDOMIndexSize("TElXMLDOMCharacterData: invalid attribute quote"));
						}
					}
				}
				else
				{
					s = Parser().GetUntil(new TElXMLValidationFunc(__Global.isXMLref));
				}
				// An empty read leaves result false and fLoaded unset, so the caller sees no node
				// was parsed.
				if (s != "")
				{
					fNodeValue = s;
					fLenInStream = (int) (Parser().LastPos - fPosInStream);
					SBUtils.__Global.SetLength(ref fRawData, 0);
					fLoaded = true;
					result = true;
				}
			}
			else
			{
				if ((fParentNode != null) && ((fParentNode) is TElXMLDOMAttr))
				{
					if ((fParentNode as TElXMLDOMAttr).Quote == '"')
					{
						Parser().GetUntilSkip(new TElXMLValidationFunc(__Global.isXMLattr1));
					}
					else
					{
						if ((fParentNode as TElXMLDOMAttr).Quote == '\'')
						{
							Parser().GetUntilSkip(new TElXMLValidationFunc(__Global.isXMLattr2));
						}
						else
						{
							throw (new EXMLDOMIndexSize("TElXMLDOMCharacterData: invalid attribute quote"));
						}
					}
				}
				else
				{
					Parser().GetUntilSkip(new TElXMLValidationFunc(__Global.isXMLref));
				}
				// Skip-only path: the text is passed over without being kept, and the node counts
				// as parsed only if it consumed at least one character.
				fLenInStream = (int) (Parser().LastPos - fPosInStream);
				SBUtils.__Global.SetLength(ref fRawData, 0);
				fLoaded = false;
				result = fLenInStream > 0;
			}
			return result;
		}

		protected internal override void InternalSaveToStream(short aMethod)
		{
			// For any method other than 0, text directly under the document is not written.
			if ((aMethod != 0) && ((fParentNode) is TElXMLDOMDocument))
			{
				return;
			}
			bool Unload = false;
			// An unloaded node is read back with mode 7, which includes bit 4, and then emptied
			// again after writing, so saving leaves its loaded state as it was.
			if (!fLoaded)
			{
				ReloadData(7);
				Unload = true;
			}
			// Every method writes the text normalized, so '&' and '<' in it are escaped.
			Parser().Write(NormalizeText(fNodeValue));
			if (Unload)
			{
				fNodeValue = "";
				fLoaded = false;
			}
		}
		
		// length of Data
		protected internal int GetLength()
		{
			String value;
			value = fNodeValue;
			// A null value counts as length 0.
			return ((value == null) ? 0 : value.Length);
		}
		

		public override void UnloadData(short DataToUnload)
		{
			base.UnloadData(DataToUnload);
			if ((DataToUnload & fModeType) == fModeType)
			{
				fNodeValue = "";
				fLoaded = false;
			}
		}

		// count:   byte number starting from offset
		//          to extract
		// offset:  start offset of substring to extract
		public string SubstringData(int ofs, int len)
		{
			// Offsets past the end throw, and the count is clamped. Example: with Length 5, ofs 3
			// and len 10, Substring(3, 2) returns the last two characters.
			if (ofs > Length)
			{
				throw (new EXMLDOMIndexSize("CharacterData.SubstringData"));
			}
			string result;
			if (ofs+len <= Length)
			{
				result = fNodeValue.Substring(ofs, len);
			}
			else
			{
				result = fNodeValue.Substring(ofs, Length-ofs);
			}
			return result;
		}

		public void AppendData(string arg)
		{
			// string.Concat treats a null value or argument as empty.
			fNodeValue = string.Concat(fNodeValue, arg);
		}

		// offset:  start offset of substring to extract
		public void InsertData(int ofs, string arg)
		{
			if ((ofs > Length) || (Length < 0))
			{
				throw (new EXMLDOMIndexSize("CharacterData.InsertData"));
			}
			// An offset equal to Length appends at the end.
			fNodeValue = fNodeValue.Insert(ofs, arg);
		}

		// count:   byte number starting from offset
		//          to extract
		// offset:  start offset of substring to extract
		public void DeleteData(int ofs, int len)
		{
			if (ofs > Length)
			{
				throw (new EXMLDOMIndexSize("CharacterData.DeleteData"));
			}
			// Deletion is clamped the same way. With Length 5, ofs 2 and len 9, characters 2 to 4
			// are removed.
			if (ofs + len <= Length)
			{
				fNodeValue = fNodeValue.Remove(ofs, len);
			}
			else
			{
				fNodeValue = fNodeValue.Remove(ofs, Length - ofs);
			}
		}

		// count:   byte number starting from offset
		//          to extract
		// offset:  start offset of substring to extract
		public void ReplaceData(int ofs, int len, string arg)
		{
			// Deleting first means the insert lands at the same offset. The delete's clamping lets
			// a len past the end replace everything from ofs on.
			DeleteData(ofs, len);
			InsertData(ofs, arg);
		}



		protected internal TElXMLDOMCharacterData(TElXMLDOMDocument aOwner) : base (aOwner)
		{
		}		

		public string Data 
		{
			get 
			{
				return fNodeValue;
			}
		}

		public int Length 
		{
			get
			{
				return GetLength();
			}
		}
	}

	
	// 
	// Represents an attribute.
	// 
	/// <summary>A class specifying XML element attribute.</summary>
	/// <remarks><code>TElXMLDOMAttr</code> class encapsulates one element attribute in the tree, as well as
	/// work with a list of such attributes.</remarks>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLDOMAttr : TElXMLDOMNode {
		/// <summary>
		/// Defaults to a double quote in the constructor. Parsing overwrites it with the quote
		/// actually read, and saving with methods 0 and 5 reuses it.
		/// </summary>
		protected internal char fQuote;
		// a boolean flag corresponding to "specified" XML DOM attribute
		protected internal bool fSpecified;
		// earlier version of DOM preliminary processing provides no element
		// to belongs easily
		// so this attribute is needed
		protected internal TElXMLDOMNamedNodeMap fAttrOwner;


		protected internal TElXMLDOMAttr(TElXMLDOMDocument aOwner) : base(aOwner) 
		{
			fNodeType = TElXMLDOMNodeType.ntAttribute;
			fQuote = '"';
		}


		protected internal override bool ParseFromStream(short Mode, bool aReload) 
		{
			bool result = false;
			if (aReload)
			{
				Parser().sPos = fPosInStream;
				Parser().NextChar();
			}
			else
			{
				fPosInStream = (int) Parser().LastPos;
			}
			string s = default(string);
			// When no name token can be read, the method returns false and nothing else is
			// consumed.
			if (!(Parser().GetNMtok(ref s)))
			{
				return result;
			}
			// A bare "xmlns" is stored as the prefix with an empty node name. Saving then writes
			// just "xmlns", since only one part is non-empty.
			if (s == "xmlns")
			{
				fPrefix = s;
				fNodeName = "";
			}
			else
			{
				fPrefix = __Global.nsGetPrefix(s);
				fNodeName = __Global.nsGetLocalName(s);
			}
			Parser().SkipBlank();
			if (!(Parser().CheckFor("=", false)))
			{
				Parser().RaiseExc("TElXMLDOMAttr: missing '='");
			}
			Parser().SkipBlank();
			if ((Parser().Last != '\'') && (Parser().Last != '"'))
			{
				Parser().RaiseExc("TElXMLDOMAttr: quotes expected");
			}
			// The opening quote is kept so that child text parsing knows which character ends the
			// value.
			fQuote = Parser().Last;
			Parser().NextChar();
			// A reload rebuilds children from the stream. A first parse builds them here until the
			// closing quote, or until a child fails to parse.
			if (aReload)
			{
				ReloadChildrenFromStream(Mode);
				fLoaded = true;
			}
			else
			{
				while (true)
				{
					// look for closing quote
					if (Parser().CheckFor(new string(fQuote,1), false))
					{
						break;
					}
					TElXMLDOMNode n;
					// An entity reference is created with a placeholder name, appended first so it
					// has this attribute as parent, and then parses its real content.
					if (Parser().CheckFor("&", true))
					{
						n = fOwnerDocument.CreateEntityReference(" ");
						AppendChild(n);
						if (!(n.SafeParseFromStream(Mode, false)))
						{
							break;
						}
					}
					else
					{
						// Text children are parsed with mode 7, so their values are loaded
						// immediately. They stop at this attribute's quote because their parent is
						// an attribute.
						n = fOwnerDocument.CreateTextNode("");
						AppendChild(n);
						if (!(n.SafeParseFromStream(7, false)))
						{
							break;
						}
					}
				}
			}
			// Blanks after the closing quote are consumed and counted in fLenInStream.
			Parser().SkipBlank();
			fLenInStream = (int) (Parser().LastPos - fPosInStream);
			SBUtils.__Global.SetLength(ref fRawData, 0);
			fLoaded = true;
			return true;
		}

		protected internal override void InternalSaveToStream(short aMethod) 
		{
			string s;
			// Writes prefix:name only when both parts are present; otherwise whichever part is
			// set.
			if ((((fNodeName != null) ? fNodeName.Length : 0) > 0) && (((fPrefix != null) ? fPrefix.Length : 0) > 0))
			{
				s = fPrefix + ":" + fNodeName;
			}
			else
			{
				s = fPrefix + fNodeName;
			}
			// Methods 0 and 5 keep the original quote character; every other method writes a
			// double quote.
			if ((aMethod == 0) || (aMethod == 5))
			{
				Parser().Write(s + "=" + new string(fQuote,1));
			}
			else
			{
				Parser().Write(s + "=\"");
			}
			TElXMLDOMNode t = fFirstChild;
			while (t != null)
			{
				// For methods 0 and 5, children of a specified attribute are written with method 2
				// instead of the caller's method.
				if (fSpecified && ((aMethod == 0) || (aMethod == 5)))
				{
					t.SafeSaveToStream(2);
				}
				else
				{
					t.SafeSaveToStream(aMethod);
				}
				t = t.NextSibling;
			}
			if ((aMethod == 0) || (aMethod == 5))
			{
				Parser().Write(new string(fQuote,1));
			}
			else
			{
				Parser().Write("\"");
			}
		}

		protected internal override string GetNodeValue()
		{
			string result = "";
			if (fFirstChild != null)
			{
				TElXMLDOMNode n = fFirstChild;
				while (n != null)
				{
					// Entity references are turned back into characters. The five predefined names
					// map to their characters, and a non-negative numeric value becomes that
					// character code, so "amp" gives "&". Any other name is kept as "&name;".
					// Other children add their NodeValue as is.
					if (n.NodeType == TElXMLDOMNodeType.ntEntityReference)
					{
						var sbTemp = n.NodeValue;
						string tempStr;
						if (sbTemp == "apos")
						{
							tempStr = "'";
						}
						else if (sbTemp == "amp")
						{
							tempStr = "&";
						}
						else if (sbTemp == "lt")
						{
							tempStr = "<";
						}
						else if (sbTemp == "gt")
						{
							tempStr = ">";
						}
						else if (sbTemp == "quot")
						{
							tempStr = "\"";
						}
						else if (SBUtils.__Global.StrToIntDef(sbTemp, -1) >= 0)
						{
							tempStr = new string((char)((short) SBUtils.__Global.StrToInt(sbTemp)), 1);
						}
						else
						{
							tempStr = "&" + sbTemp + ";";
						}
						result += tempStr;
					}
					else
					{
						result += n.NodeValue;
					}
					n = n.NextSibling;
				}
			}
			return result;
		}

		protected internal override void SetNodeValue(string aValue)
		{
			// Setting a value marks the attribute as specified. The new text node takes the place
			// of all existing children.
			fSpecified = true;
			TElXMLDOMText t = new TElXMLDOMText(fOwnerDocument);
			t.fNodeValue = aValue;
			if (fFirstChild != null)
			{
				// Trailing children are removed first, so ReplaceChild swaps out the only one
				// left.
				while (fFirstChild.NextSibling != null)
				{
					RemoveChild(fFirstChild.NextSibling);
				}
				ReplaceChild(t, fFirstChild);
			}
			else
			{
				AppendChild(t);
			}
		}

		protected internal TElXMLDOMElement GetOwnerElement()
		{
			TElXMLDOMElement result = null;
			// Returns null when no map owns the attribute, or when the map's owner node is not an
			// element.
			if (fAttrOwner == null)
			{
				return result;
			}
			TElXMLDOMNode t = fAttrOwner.fOwnerNode;
			if (t.fNodeType != TElXMLDOMNodeType.ntElement)
			{
				return result;
			}
			return t as TElXMLDOMElement;
		}
		
		public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
		{
			// The clone's fAttrOwner stays unset, so it is unowned and can be passed to
			// SetNamedItem. Children are copied only when Deep is true.
			TElXMLDOMNode result = new TElXMLDOMAttr(aCloneOwner);
			result.fPrefix = fPrefix;
			result.fNamespaceURI = fNamespaceURI;
			result.fNodeName = fNodeName;
			(result as TElXMLDOMAttr).fQuote = fQuote;
			(result as TElXMLDOMAttr).fSpecified = fSpecified;
			if (Deep)
			{
				CloneChildren(result, aCloneOwner);
			}
			return result;
		}
		
		// quoting character used
		public char Quote
		{
			get
			{
				return fQuote;
			}
			set
			{
				// No check is made here. Child text parsing throws if this is neither " nor '.
				fQuote = value;
			}
		}
		
		// equivalent to NodeValue in XML DOM
		public string Value
		{
			set
			{
				SetNodeValue(value);
			}
			get
			{
				return GetNodeValue();
			}
		}
		
		// read-only; returns the element node to which the Attr interface is attached
		public TElXMLDOMElement OwnerElement
		{
			get
			{
				return GetOwnerElement();
			}
		}

	}

}
