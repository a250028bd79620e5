/*
 * Abstract base for DOM nodes. Each node sits in a doubly linked child list with first and last
 * child pointers, a parent link and a zero-based sibling index, and the DOM2 tree operations here
 * keep all of these in step. Derived nodes supply ParseFromStream and InternalSaveToStream. The
 * Safe wrappers around those two rewind the owner document's parser after a failed parse and, when
 * writing to the document stream, record where the node's bytes lie so RawData can read them back
 * lazily. OuterXML instead sends output through a temporary string codec attached to the same
 * shared parser.
 */
using SBUtils;
using SBXMLCharsets;
using SBXMLDefs;
using SBXMLPath;
using System;

namespace SBXMLCore
{
	/// <summary>
	/// Node
	/// <para>
	/// DOM2 XML Node Interface. XML element is represented by TElXMLDOMElement type,
	/// all other components of XML document (see DOM Levels documentation for the details)
	/// are represented by descendant types of TElXMLDOMNode.
	/// </para>
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public abstract class TElXMLDOMNode
	{
		/// <summary>
		/// True once the node's data is in memory; set by the constructor and again after each save
		/// to the document stream.
		/// </summary>
		protected internal bool fLoaded;
		/// <summary>
		/// Cached bytes of the node from the document stream; an empty array means GetRawData must
		/// read them again.
		/// </summary>
		protected internal byte[] fRawData;
		/// <summary>
		/// Start offset and byte length of the node in the document stream, written by
		/// SafeSaveToStream and read by GetRawData.
		/// </summary>
		protected internal int fPosInStream;
		protected internal int fLenInStream;
		protected internal string fNodeName;
		protected internal string fNodeValue;
		protected internal string fPrefix;
		protected internal int fNodeType;
		protected internal TElXMLDOMNode fParentNode;
		protected internal TElXMLDOMNode fPreviousSibling;
		protected internal TElXMLDOMNode fNextSibling;
		protected internal TElXMLDOMNode fFirstChild;
		protected internal TElXMLDOMNode fLastChild;
		protected internal TElXMLDOMDocument fOwnerDocument;
		protected internal string fNamespaceURI;
		protected internal TElXMLDOMNodeList fChildNodes;
		/// <summary>
		/// Zero-based position among siblings; AppendChild, InsertBefore and RemoveChild keep it
		/// matching the linked list order.
		/// </summary>
		protected internal int fRelativeIndex;
		
		protected internal abstract bool  ParseFromStream(short Mode, bool aReload);
		
		protected internal abstract void  InternalSaveToStream(short aMethod);
		
		/// <summary>
		/// Saves the children in list order, each through SafeSaveToStream so that their stream
		/// offsets get recorded.
		/// </summary>
		protected internal void  SaveChildrenToStream(short aMethod)
		{
			TElXMLDOMNode vChild;
			
			vChild = this.FirstChild;
			while (vChild != null)
			{
				vChild.SafeSaveToStream(aMethod);
				vChild = vChild.NextSibling;
			}
		}
		
		/// <summary>
		/// Re-parses each child in order and returns false at the first failure; a node with no
		/// children returns true.
		/// </summary>
		protected internal virtual bool  ReloadChildrenFromStream(short Mode)
		{
			TElXMLDOMNode vChild;
			
			bool Result = false;
			vChild = this.FirstChild;
			while (vChild != null)
			{
				if (!vChild.SafeParseFromStream(Mode, true))
					return Result;
				vChild = vChild.NextSibling;
			}
			Result = true;
			return Result;
		}
		
		/// <summary>
		/// Parser() and Codec() read the owner document's shared objects, so the node must have an
		/// owner before either is called.
		/// </summary>
		protected internal TElXMLParser Parser()
		{
			TElXMLParser Result = this.fOwnerDocument.fParser;
			return Result;
		}
		
		protected internal TElXMLCodec Codec()
		{
			TElXMLCodec Result = this.fOwnerDocument.fEnc;
			return Result;
		}
		
		/// <summary>
		/// Deep-clones each child into aCloneOwner and appends the copies to aCopy in the same
		/// order.
		/// </summary>
		protected internal void  CloneChildren(TElXMLDOMNode aCopy, TElXMLDOMDocument aCloneOwner)
		{
			TElXMLDOMNode vClone;
			TElXMLDOMNode vChild;
			
			vChild = this.FirstChild;
			while (vChild != null)
			{
				vClone = vChild.CloneNode(true, aCloneOwner);
				
				// For element copies fDisablePrefixUpdate is raised only around AppendChild, which
				// is where UpdatePrefix runs for elements, and lowered again right after.
				if (vClone is TElXMLDOMElement)
				{
					(vClone as TElXMLDOMElement).fDisablePrefixUpdate = true;
					aCopy.AppendChild(vClone);
					(vClone as TElXMLDOMElement).fDisablePrefixUpdate = false;
				}
				else
					aCopy.AppendChild(vClone);
				
				vChild = vChild.NextSibling;
			}
		}
		
		protected internal TElXMLDOMNode(TElXMLDOMDocument aOwner)
			: base()
		{
			fOwnerDocument = aOwner;
			fPrefix = "";
			fNodeName = "";
			fNodeValue = "";
			fLoaded = true;
			// RawData starts empty, so its first read goes to the stream.
			SBUtils.__Global.SetLength(ref fRawData, 0);
			fNamespaceURI = "";
			fRelativeIndex = 0;
		}
		
		/// <summary>
		/// Escapes text for output, choosing entities by whether the parent node is an attribute.
		/// '&lt;' and '&amp;' are always escaped and '&gt;' only outside attributes. '"', tab and
		/// newline are escaped only inside attributes. A null or empty input gives an empty string.
		/// </summary>
		protected internal string NormalizeText(string hs)
		{
			string Result;
			
			char[] Buffer = null;
			int BufPos;
			int Index;
			string TempStr;
			string v;
			
			// The buffer starts at the input length and grows as entities lengthen the text. For
			// "a<b": 'a' fills slot 0; "&lt;" needs 5 slots, so the buffer grows from 3 to 5; 'b'
			// then finds it full and it grows to 5 + 1 + 1 = 7. The result is "a&lt;b".
			SBUtils.__Global.SetLength(ref Buffer, (hs == null) ? 0 : hs.Length);
			BufPos = 0;
			{
				v = hs;
				for (Index = 0; Index <= ((v == null) ? 0 : v.Length) - 1; Index++) {
					TempStr = "";
					// Characters below space other than tab and newline become hexadecimal
					// references in upper case, so a carriage return becomes "&#xD;".
					if (hs[Index] == '\n') {
						if ((fParentNode != null) && ((fParentNode is TElXMLDOMAttr)))
							TempStr = "&#xA;";
					}
					else if (hs[Index] == '\t') {
						if ((fParentNode != null) && ((fParentNode is TElXMLDOMAttr)))
							TempStr = "&#x9;";
					}
					else if (hs[Index] < ' ')
						TempStr = "&#x" + SBUtils.__Global.IntToHex((short)(hs[Index]), 0).ToUpper() + ";";
					else if ((hs[Index] == '"') && (fParentNode != null) && (fParentNode is TElXMLDOMAttr))
						TempStr = "&quot;";
					else if ((hs[Index] == '<')) 
						TempStr = "&lt;";
					else if ((hs[Index] == '>') && ((fParentNode == null) || !(fParentNode is TElXMLDOMAttr)))
						TempStr = "&gt;";
					else if (hs[Index] == '&') 
						TempStr = "&amp;";
					// An empty TempStr means no escaping applies and the character is copied as
					// is.
					if (TempStr.Length == 0) {
						if (BufPos >= ((System.Array) Buffer).Length)
							SBUtils.__Global.SetLength(ref Buffer, BufPos + (BufPos >>2) + 1);
						Buffer[BufPos + 0] = hs[Index];
						BufPos++;
					}
					else {
						// Grows to fit the whole entity, or by a quarter of the used length when
						// that is larger.
						if (((System.Array) Buffer).Length < (BufPos + TempStr.Length))
							if ((BufPos + TempStr.Length) < (BufPos + (BufPos >>2)))
								SBUtils.__Global.SetLength(ref Buffer, BufPos + (BufPos >>2));
							else
								SBUtils.__Global.SetLength(ref Buffer, BufPos + TempStr.Length);
						{
							var Entity = TempStr;
							for (var EntityIndex = 0; EntityIndex <= Entity.Length - 1; EntityIndex++) {
								Buffer[BufPos + 0] = TempStr[EntityIndex];
								BufPos++;
							}
						}
					}
				}
			}
			// Only the first BufPos characters are filled; any spare capacity is dropped.
			Result = new string(Buffer, 0, BufPos);
			return Result;
		}
		
		/// <summary>
		/// Creates the child list on first use and returns that same instance afterwards.
		/// </summary>
		protected internal virtual TElXMLDOMNodeList GetChildNodes()
		{
			TElXMLDOMNodeList Result;
			
			if (fChildNodes == null)
				fChildNodes = new TElXMLDOMNodeList(this, "*", false);
			Result = fChildNodes;
			
			return Result;
		}
		
		/// <summary>
		/// Remembers the parser's LastPos. If the parse fails, the parser is moved back there and
		/// advanced with NextChar, so a failed parse leaves the input where this node's parse
		/// began.
		/// </summary>
		protected internal bool SafeParseFromStream(short Mode, bool aReload)
		{
			bool Result;
			long Pos;
			
			Pos = this.Parser().LastPos;
			
			Result = ParseFromStream(Mode, aReload);
			
			if (!Result)
			{
				this.Parser().sPos = (int)(Pos);
				this.Parser().NextChar();
			}
			return Result;
		}
		
		/// <summary>
		/// Offsets are recorded only when a parser exists and has no output codec attached.
		/// Rendering OuterXML attaches a string codec, so it leaves the recorded offsets untouched.
		/// After a stream save the cached bytes are cleared so that RawData reads the newly written
		/// range.
		/// </summary>
		protected internal void  SafeSaveToStream(short aMethod)
		{
			if (this.Parser() != null && (this.Parser().fOEnc == null))
				fPosInStream = (int)this.Parser().sPos;
			
			InternalSaveToStream(aMethod);
			
			if (this.Parser() != null && (this.Parser().fOEnc == null))
			{
				fLenInStream = (int)(this.Parser().sPos - fPosInStream);
				SBUtils.__Global.SetLength(ref fRawData, 0);
				fLoaded = true;
			}
		}
		
		/// <summary>
		/// Loads the bytes lazily: it seeks the owner's codec stream to fPosInStream, reads
		/// fLenInStream bytes and restores the old position, so the stream position is unchanged
		/// afterwards. It throws when the owner has no codec. With a length of 0 the cache stays
		/// empty and every call repeats the seek.
		/// </summary>
		protected internal byte[] GetRawData()
		{
			byte[] Result;
			
			if ((fRawData == null) || (fRawData.Length == 0))
			{
				if (this.fOwnerDocument.Enc == null)
					throw new EElXMLError("Failed to load RawData.");
				
				long OldPos = fOwnerDocument.Enc.Stream.Position;
				fOwnerDocument.Enc.Stream.Position = fPosInStream;
				SBUtils.__Global.SetLength(ref fRawData, fLenInStream);
				__Global.ReadArr(fOwnerDocument.Enc.Stream, fRawData);
				fOwnerDocument.Enc.Stream.Position = OldPos;
			}
			Result = fRawData;
			return Result;
		}
		
		protected internal string GetOuterXML()
		{
			string Result;
			Result = GetOuterXMLCanonical(0);
			return Result;
		}
		
		/// <summary>
		/// Gives "prefix:name" when a prefix is set and the bare name otherwise; NodeName uses
		/// this, while LocalName returns the bare name.
		/// </summary>
		protected internal string GetFQNodeName()
		{
			string Result;
			
			if (string.IsNullOrEmpty(fPrefix))
				Result = fNodeName;
			else
				Result = fPrefix + ":" + fNodeName;
			
			return Result;
		}
		
		protected internal virtual string GetNodeValue()
		{
			string Result;
			Result = fNodeValue;
			return Result;
		}
		
		protected internal virtual void  SetNodeValue(string aValue)
		{
			fNodeValue = aValue;
		}
		
		protected internal virtual TElXMLDOMNode GetFirstChild()
		{
			TElXMLDOMNode Result;
			Result = fFirstChild;
			return Result;
		}
		
		protected internal virtual TElXMLDOMNode GetLastChild()
		{
			TElXMLDOMNode Result;
			Result = fLastChild;
			return Result;
		}
		
		protected internal virtual TElXMLDOMNamedNodeMap GetAttributes()
		{
			return null;
		}
		
		/// <summary>
		/// ReloadData
		/// <para>
		/// Reloads node data from stream.
		/// </para>
		/// <para>
		/// Returns True if loaded OK, False otherwise
		/// </para>
		/// </summary>
		public bool ReloadData(short LoadedData)
		{
			bool Result;
			long Pos;
			
			// Needs both a parser and a codec on the owner document.
			if (this.Parser() == null || (this.OwnerDocument.fEnc == null))
				throw new EElXMLError("Failed to reload node data.");
			
			// Unlike SafeParseFromStream, this puts the parser back to its earlier position
			// whether or not the parse succeeds.
			Pos = this.Parser().LastPos;
			Result = ParseFromStream(LoadedData, true);
			this.Parser().sPos = (int)(Pos);
			this.Parser().NextChar();
			
			return Result;
		}
		
		/// <summary>
		/// UnloadData
		/// <para>
		/// Recursively unloads DataToUnload from the node and all node's children
		/// (so that it could be reloaded from stream later).
		/// </para>
		/// </summary>
		public virtual void  UnloadData(short DataToUnload)
		{
			// The base only walks the children, passing DataToUnload down to each.
			TElXMLDOMNode vChild;
			
			vChild = this.FirstChild;
			while (vChild != null)
			{
				vChild.UnloadData(DataToUnload);
				vChild = vChild.NextSibling;
			}
		}
		
		/// <summary>
		/// Serializes into a fresh string codec. A parser is created on the owner if it has none,
		/// the codec is attached as that parser's output for the duration of InternalSaveToStream,
		/// and it is detached before returning. aMethod is passed through to the node's save.
		/// </summary>
		public virtual string GetOuterXMLCanonical(short aMethod)
		{
			string Result;
			
			TElXMLStringCodec OEnc;
			
			if (fOwnerDocument.fParser == null)
				fOwnerDocument.fParser = new TElXMLParser(this.OwnerDocument, false, "", false);
			
			OEnc = new TElXMLStringCodec();
			fOwnerDocument.fParser.fOEnc = OEnc;
			
			InternalSaveToStream(aMethod);
			
			Result = OEnc.Data;
			
			fOwnerDocument.fParser.fOEnc = null;
			object CodecObj = OEnc;
			SBUtils.__Global.FreeAndNil(ref CodecObj);
			return Result;
		}
		
		/// <summary>
		/// The base ignores InclNSPrefixList.
		/// </summary>
		public virtual string GetOuterXMLCanonical(short aMethod, string InclNSPrefixList)
		{
			string Result;
			Result = GetOuterXMLCanonical(aMethod);
			return Result;
		}
		
		/// <summary>
		/// SelectNodes
		/// <para>
		/// Implements DOM2 method SelectNodes.
		/// </para>
		/// <para>
		/// See DOM2 and XPath specifications for the details.
		/// </para>
		/// </summary>
		public TElXMLNodeSet SelectNodes(string XPath)
		{
			TElXMLNodeSet Result;
			
			// Uses the owner document's default namespace map, creating it on first use; all nodes
			// of that document share it.
			if (this.OwnerDocument.FDefaultNSMap == null)
				this.OwnerDocument.FDefaultNSMap = new TElXMLNamespaceMap();
			
			Result = SelectNodes(XPath, this.OwnerDocument.FDefaultNSMap);
			return Result;
		}
		
		public TElXMLNodeSet SelectNodes(string XPath, TElXMLNamespaceMap NSMap)
		{
			TElXMLNodeSet Result;
			TElXPath Query;
			
			Query = new TElXPath();
			try
			{
				Result = new TElXMLNodeSet(false);
				
				// If the map binds the empty prefix to a non-empty namespace, that binding is
				// reset to the empty namespace before the query runs. This changes the map the
				// caller passed in.
				if (!string.IsNullOrEmpty(NSMap.FindNamespace("")))
					NSMap.AddNamespace("", "");
				
				Query.ProcessQuery(XPath, Result, this, NSMap, null);
			}
			finally
			{
				object QueryObj = Query;
				SBUtils.__Global.FreeAndNil(ref QueryObj);
			}
			return Result;
		}
		
		/// <summary>
		/// InsertBefore
		/// <para>
		/// DOM2 XML Node Interface.
		/// </para>
		/// </summary>
		public virtual TElXMLDOMNode InsertBefore(TElXMLDOMNode NewChild, TElXMLDOMNode RefChild)
		{
			TElXMLDOMNode Result;
			
			// A null RefChild turns the call into AppendChild. A null NewChild with a non-null
			// RefChild returns null without changes.
			Result = NewChild;
			if (RefChild == null)
			{
				AppendChild(NewChild);
				return Result;
			}
			if (NewChild == null)
				return Result;
			
			if (NewChild.fOwnerDocument != fOwnerDocument)
				throw new EXMLDOMWrongDocument("Node.InsertBefore");
			
			if (NewChild.NodeType == 9)
				throw new EXMLDOMNotSupported("Node.InsertBefore w/ Document");
			if (NewChild.NodeType == 11)
				throw new EXMLDOMNotSupported("Node.InsertBefore w/ DocumentFragment");
			
			// The node must be detached before insertion, and RefChild must be a child of this
			// node.
			if (NewChild.fParentNode != null)
				throw new EXMLDOMHierarchyRequest("Node.InsertBefore -> cannot reuse node");
			
			if (RefChild.ParentNode != this)
				throw new EXMLDOMHierarchyRequest("Node.InsertBefore");
			
			// RefChild's old previous sibling is read here before RefChild.fPreviousSibling is
			// overwritten two steps later. fLastChild is never touched because RefChild stays
			// after the new node.
			NewChild.fNextSibling = RefChild;
			
			if (RefChild == fFirstChild)
				fFirstChild = NewChild;
			else
				RefChild.fPreviousSibling.fNextSibling = NewChild;
			
			NewChild.fPreviousSibling = RefChild.fPreviousSibling;
			RefChild.fPreviousSibling = NewChild;
			
			NewChild.fParentNode = this;
			// The new node takes RefChild's index, and RefChild plus every later sibling shift up
			// by one. Inserting before index 1 of three children gives the new node 1 and moves
			// the old 1 and 2 to 2 and 3.
			NewChild.fRelativeIndex = RefChild.fRelativeIndex;
			while (true)
			{
				if (RefChild == null)
					break;
				RefChild.fRelativeIndex++;
				RefChild = RefChild.NextSibling;
			}
			
			// Type 1 is an element; its prefix is updated only after it is linked under this node.
			if (NewChild.NodeType == 1)
				(NewChild as TElXMLDOMElement).UpdatePrefix(true);
			
			return Result;
		}
		
		/// <summary>
		/// ReplaceChild
		/// <para>
		/// DOM2 XML Node Interface.
		/// </para>
		/// </summary>
		public virtual TElXMLDOMNode ReplaceChild(TElXMLDOMNode NewChild, TElXMLDOMNode OldChild)
		{
			TElXMLDOMNode Result;
			
			// Inserting first keeps OldChild a valid reference point. With a null OldChild the new
			// node is appended and nothing is removed.
			InsertBefore(NewChild, OldChild);
			if (OldChild != null)
				RemoveChild(OldChild);
			
			Result = NewChild;
			return Result;
		}
		
		/// <summary>
		/// RemoveChild
		/// <para>
		/// DOM2 XML Node Interface.
		/// </para>
		/// </summary>
		public virtual void  RemoveChild(TElXMLDOMNode OldChild)
		{
			if (OldChild == null)
				return;
			
			// Unlinks OldChild by moving the first or last pointer or by joining its neighbours,
			// then lowers the index of each later sibling by one. Removing index 1 of four
			// children renumbers the old 2 and 3 to 1 and 2.
			if (OldChild.ParentNode != this)
				throw new EXMLDOMHierarchyRequest("Node.RemoveChild");
			
			if (OldChild == fFirstChild)
				fFirstChild = fFirstChild.fNextSibling;
			else
				OldChild.fPreviousSibling.fNextSibling = OldChild.fNextSibling;
			
			if (OldChild == fLastChild)
				fLastChild = fLastChild.fPreviousSibling;
			else
				OldChild.fNextSibling.fPreviousSibling = OldChild.fPreviousSibling;
			
			TElXMLDOMNode tmpChild = OldChild.fNextSibling;
			while (tmpChild != null)
			{
				tmpChild.fRelativeIndex--;
				tmpChild = tmpChild.fNextSibling;
			}
			
			object OldChildObj = OldChild;
			SBUtils.__Global.FreeAndNil(ref OldChildObj);
		}
		
		/// <summary>
		/// AppendChild
		/// <para>
		/// DOM2 XML Node Interface.
		/// </para>
		/// </summary>
		public virtual TElXMLDOMNode AppendChild(TElXMLDOMNode NewChild)
		{
			TElXMLDOMNode Result;
			
			if (NewChild == null)
				return NewChild;
			
			if (NewChild.fOwnerDocument != fOwnerDocument)
				throw new EXMLDOMWrongDocument("Node.AppendChild");
			
			if (NewChild.NodeType == 9)
				throw new EXMLDOMNotSupported("Node.AppendChild w/ Document");
			if (NewChild.NodeType == 11)
				throw new EXMLDOMNotSupported("Node.AppendChild w/ DocumentFragments");
			
			// Walks from this node up to the root. Meeting NewChild means it is this node or one
			// of its ancestors, and appending it would create a cycle.
			TElXMLDOMNode tmpParent = this;
			while (true)
			{
				if (tmpParent == null)
					break;
				if (tmpParent == NewChild)
					throw new EXMLDOMHierarchyRequest("Node.AppendChild -> cycled appending");
				tmpParent = tmpParent.ParentNode;
			}
			
			if (NewChild.fParentNode != null)
				throw new EXMLDOMHierarchyRequest("Node.AppendChild -> cannot reuse node");
			
			// In a non-empty list the node is linked after the current last child and continues
			// its numbering; in an empty list it becomes the first child with index 0.
			if (fFirstChild != null)
			{
				fLastChild.fNextSibling = NewChild;
				NewChild.fPreviousSibling = fLastChild;
				NewChild.fRelativeIndex = fLastChild.fRelativeIndex + 1;
			}
			else
			{
				fFirstChild = NewChild;
				NewChild.fRelativeIndex = 0;
			}
			
			fLastChild = NewChild;
			NewChild.fParentNode = this;
			
			if (NewChild.NodeType == 1)
				(NewChild as TElXMLDOMElement).UpdatePrefix(true);
			
			Result = NewChild;
			return Result;
		}
		
		/// <summary>
		/// HasChildNodes
		/// <para>
		/// DOM2 XML Node Interface.
		/// </para>
		/// </summary>
		public virtual bool  HasChildNodes()
		{
			bool Result;
			Result = fFirstChild != null;
			return Result;
		}
		
		/// <summary>
		/// CloneNode
		/// <para>
		/// DOM2 XML Node Interface.
		/// </para>
		/// </summary>
		public TElXMLDOMNode CloneNode(bool Deep)
		{
			TElXMLDOMNode Result;
			Result = CloneNode(Deep, fOwnerDocument);
			return Result;
		}
		
		/// <summary>
		/// Normalize
		/// <para>
		/// DOM2 XML Node Interface.
		/// </para>
		/// </summary>
		public void  Normalize()
		{
			TElXMLDOMNode tmpNode;
			TElXMLDOMNode TempPrev;
			
			// Merges each run of adjacent text nodes (type 3) into the first one and calls
			// Normalize on every other child. After a merge the loop resumes from the merged node,
			// so texts "a", "b", "c" become "ab" and then "abc" in one pass.
			tmpNode = this.FirstChild;
			TempPrev = null;
			while (tmpNode != null)
			{
				if ((TempPrev != null) && (TempPrev.NodeType == 3) && (tmpNode.NodeType == 3))
				{
					(TempPrev as TElXMLDOMText).AppendData((tmpNode as TElXMLDOMText).Data);
					RemoveChild(tmpNode);
					tmpNode = TempPrev;
				}
				else
					tmpNode.Normalize();
				
				TempPrev = tmpNode;
				tmpNode = tmpNode.NextSibling;
			}
		}
		
		/// <summary>
		/// HasAttributes
		/// <para>
		/// DOM2 XML Node Interface
		/// </para>
		/// </summary>
		public virtual bool  HasAttributes()
		{
			return false;
		}
		
		/// <summary>
		/// isSupported
		/// <para>
		/// DOM2 XML Node Interface
		/// </para>
		/// </summary>
		public virtual bool isSupported(string Feature, string Version)
		{
			return false;
		}
		
		public virtual TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
		{
			// The base refuses to clone; CloneNode(Deep) and CloneChildren both end up here.
			throw new EXMLDOMNotSupported("CloneNode isn't implemented for " + this.GetType().Name);
		}
		
		/// <summary>
		/// FindNode
		/// <para>
		/// Finds specified direct child node.
		/// </para>
		/// </summary>
		public TElXMLDOMNode FindNode(string aNodeName)
		{
			TElXMLDOMNode Result;
			Result = FindNode(aNodeName, false);
			return Result;
		}
		
		/// <summary>
		/// Depth-first search in document order that compares the prefixed NodeName. A matching
		/// node's own children are not searched, and with Deep false only direct children are
		/// checked. Returns null when nothing matches.
		/// </summary>
		public TElXMLDOMNode FindNode(string aNodeName, bool Deep)
		{
			TElXMLDOMNode Result;
			
			Result = null;
			TElXMLDOMNode tmpNode = this.FirstChild;
			while (tmpNode != null)
			{
				if (tmpNode.NodeName == aNodeName)
				{
					Result = tmpNode;
					break;
				}
				else
				{
					if (Deep)
					{
						Result = tmpNode.FindNode(aNodeName, Deep);
						if (Result != null)
							break;
					}
				}
				tmpNode = tmpNode.NextSibling;
			}
			
			return Result;
		}
		
		/// <summary>
		/// Zero-based position among the parent's children.
		/// </summary>
		public int RelativeIndex
		{
			get
			{
				int Result;
				Result = fRelativeIndex;
				return Result;
			}
			
		}
		
		public string NodeName
		{
			get
			{
				string Result;
				Result = this.GetFQNodeName();
				return Result;
			}
			
		}
		
		public string NodeValue
		{
			get
			{
				string Result;
				Result = GetNodeValue();
				return Result;
			}
			
			set
			{
				SetNodeValue(value);
			}
			
		}
		
		public int NodeType
		{
			get
			{
				int Result;
				Result = fNodeType;
				return Result;
			}
			
		}
		
		public TElXMLDOMNode ParentNode
		{
			get
			{
				TElXMLDOMNode Result;
				Result = fParentNode;
				return Result;
			}
			
		}
		
		public TElXMLDOMNode FirstChild
		{
			get
			{
				TElXMLDOMNode Result;
				Result = GetFirstChild();
				return Result;
			}
			
		}
		
		public TElXMLDOMNode LastChild
		{
			get
			{
				TElXMLDOMNode Result;
				Result = GetLastChild();
				return Result;
			}
			
		}
		
		public TElXMLDOMNodeList ChildNodes
		{
			get
			{
				TElXMLDOMNodeList Result;
				Result = GetChildNodes();
				return Result;
			}
			
		}
		
		public TElXMLDOMNode PreviousSibling
		{
			get
			{
				TElXMLDOMNode Result;
				Result = fPreviousSibling;
				return Result;
			}
			
		}
		
		public TElXMLDOMNode NextSibling
		{
			get
			{
				TElXMLDOMNode Result;
				Result = fNextSibling;
				return Result;
			}
			
		}
		
		public TElXMLDOMNamedNodeMap Attributes
		{
			get
			{
				TElXMLDOMNamedNodeMap Result;
				Result = GetAttributes();
				return Result;
			}
			
		}
		
		public TElXMLDOMDocument OwnerDocument
		{
			get
			{
				TElXMLDOMDocument Result;
				Result = fOwnerDocument;
				return Result;
			}
			
		}
		
		/// <summary>
		/// RawData
		/// <para>
		/// An original (non-normalized) binary representation of node data.
		/// </para>
		/// </summary>
		public byte[] RawData
		{
			get
			{
				byte[] Result;
				Result = GetRawData();
				return Result;
			}
			
		}
		
		/// <summary>
		/// Byte length recorded at the last save to the document stream; 0 until one happens.
		/// </summary>
		public int RawDataLength
		{
			get
			{
				int Result;
				Result = fLenInStream;
				return Result;
			}
			
		}
		
		public bool Loaded
		{
			get
			{
				bool Result;
				Result = fLoaded;
				return Result;
			}
			
		}
		
		/// <summary>
		/// OuterXML
		/// <para>
		/// Returns node in serialized form.
		/// </para>
		/// </summary>
		public string OuterXML
		{
			get
			{
				string Result;
				Result = GetOuterXML();
				return Result;
			}
			
		}
		
		public string NamespaceURI
		{
			get
			{
				string Result;
				Result = fNamespaceURI;
				return Result;
			}
			
		}
		
		public string LocalName
		{
			get
			{
				string Result;
				Result = fNodeName;
				return Result;
			}
			
		}
		
		public string Prefix
		{
			get
			{
				string Result;
				Result = fPrefix;
				return Result;
			}
			
		}
	}
}
