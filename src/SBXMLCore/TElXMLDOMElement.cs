/*
 * Implements the element node of an in-memory XML DOM. It parses an element's start tag,
 * attributes and content through the owner document's shared parser, writes the element back out
 * in plain or canonical form, and offers DOM-style attribute access. Parsing and writing both go
 * through Parser(), whose position and codecs are shared state, so the inner-XML and
 * canonical-output methods swap a string codec in and reset it afterwards. Attributes live in
 * fAttributes, and the SetAttribute* and RemoveAttribute* methods keep each attribute's
 * fRelativeIndex equal to its slot. Prefixes are resolved by walking xmlns attributes up the
 * ancestor chain in GetCurrentNSURI, and UpdatePrefix rebinds them after attribute changes unless
 * fDisablePrefixUpdate is set.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBUtils;
namespace SBXMLCore
{


[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[ComVisible(true)]
public class TElXMLDOMElement : TElXMLDOMNode {
  /// <summary>
  /// Attributes of this element in stored order, created in the constructor and bound to both the
  /// owner document and this element; the canonical writers and the namespace walks all iterate it
  /// by index.
  /// </summary>
  protected  internal  TElXMLDOMNamedNodeMap fAttributes;
  /// <summary>
  /// When true, UpdatePrefix returns at once, so SetAttributeNS can add xmlns declarations without
  /// the prefixes of this element and its attributes being rebound in the middle of a loop; the
  /// exclusive canonical path sets and clears it.
  /// </summary>
  protected  internal bool fDisablePrefixUpdate;
  /// <summary>
  /// Set on the elements of an exclusive-canonical clone; it stops InternalSaveToStream and the
  /// node-based canonical writer from adding inclusive xmlns declarations, and changes how
  /// IsRedundantNSDeclaration treats an empty namespace value.
  /// </summary>
  protected  internal bool fExclCanon;
  
  /// <summary>
  /// Node type 1 is the DOM element type; the attribute map is created here together with the node.
  /// </summary>
  protected  internal TElXMLDOMElement (TElXMLDOMDocument aOwner) : base(aOwner)
  {
    fNodeType = 1;
    fAttributes = new TElXMLDOMNamedNodeMap(aOwner, this);
  }

  /// <summary>
  /// Parses the content after the start tag's '&gt;' up to the matching end tag, appending one
  /// child per construct. For each construct it peeks at the leading markup to choose the node
  /// kind, creates an empty node of that kind, appends it, then rewinds to where the construct
  /// began so the child's own parse reads it from its first character. It stops at end of input, at
  /// the end tag, or when a child fails to parse.
  /// </summary>
  protected  internal void ParseInnerXMLFromStream (short Mode)
  {
    int pos;
    TElXMLDOMNode p;
    // At end of input, the last position is reparsed as a text child; the loop below then ends on
    // its first check.
    if (Parser().sEOF() && new string(Parser().Last, 1) != "")
    {
      pos = (int)Parser().LastPos;
      p = fOwnerDocument.CreateTextNode("");
      AppendChild(p);
      Parser().sPos = pos;
      Parser().NextChar();
      p.SafeParseFromStream(Mode, false);
    }
    string s = null;
    while(true)
    {
      if (Parser().sEOF())
        break;

      // fNodeName still holds the full qualified name from the start tag here, because
      // ParseFromStream splits off the prefix only after this method returns, so '<a:b>…</a:b>'
      // compares 'a:b' with 'a:b'. If no name can be read after '</', the method returns without
      // looking for '>'.
      if (Parser().CheckFor("</", false))
      {
        if (!Parser().GetNMtok(ref s))
          return;

        if (fNodeName != s)
          Parser().RaiseExc("TElXMLDOMElement: closing tag name mismatch: [" + fNodeName + "] vs [" + s + "]");

        Parser().SkipBlank();
        if (!Parser().CheckFor(">", false))
          Parser().RaiseExc("TElXMLDOMElement: \">\" expected");
        break;
      }

      // The position is taken before CheckFor consumes the marker, so rewinding to it lets the
      // created child parse its own opening delimiter.
      pos = (int)Parser().LastPos;
      // The order of the checks matters: '<?', '<![CDATA[' and '<!--' are tested before the bare
      // '<', which would also match them, and anything that starts with neither '<' nor '&' is
      // text.
      if (Parser().CheckFor("<?", false))
        p = fOwnerDocument.CreateProcessingInstruction(" ", "");
      else
      if (Parser().CheckFor("<![CDATA[", false))
        p = fOwnerDocument.CreateCDATASection("");
      else
      if (Parser().CheckFor("<!--", false))
        p = fOwnerDocument.CreateComment("");
      else
      if (Parser().CheckFor("&", false))
        p = fOwnerDocument.CreateEntityReference(" ");
      else
      if (Parser().CheckFor("<", false))
        p = fOwnerDocument.CreateElementNS("", " ");
      else
        p = fOwnerDocument.CreateTextNode("");

      // The child is appended before it parses, so its ancestor chain already exists when it
      // resolves namespace prefixes during its own parse.
      AppendChild(p);
      // Setting sPos and then calling NextChar repositions the parser on the construct's first
      // character; every rewind in this file uses the same pair.
      Parser().sPos = pos;
      Parser().NextChar();
      // A failed child parse ends the content loop without raising; the child stays appended.
      if (!p.SafeParseFromStream(Mode, false))
        break;
    }
  }


  /// <summary>
  /// Parses one element starting at '&lt;'. On a first load it records the start offset, reads
  /// attributes up to '&gt;' or '/&gt;', resolves the namespaces of prefixed attributes, and parses
  /// children unless the tag was empty. On reload it seeks back to fPosInStream and re-parses the
  /// name, the children and the existing attributes instead of creating new ones. Both paths end by
  /// splitting the name, resolving the element's namespace, storing the consumed length and
  /// clearing fRawData. It returns false when the input does not start with '&lt;' or the name
  /// cannot be read.
  /// </summary>
  protected  internal override bool ParseFromStream (short Mode, bool aReload)
  {
    bool result = false;
    bool emptyElem = false;
    string s = null;
    TElXMLDOMAttr atts;
    if (aReload)
    {
      Parser().sPos = fPosInStream;
      Parser().NextChar();
    }
    else
      fPosInStream = (int)Parser().LastPos;
    if (Parser().CheckFor("<", false))
    {
      if (!Parser().GetNMtok(ref s))
        return result;
      
      fNodeName = s;
      if (aReload)
      {
        if (!ReloadChildrenFromStream(Mode))
          Parser().RaiseExc("Can't reload children of \"" + fNodeName + "\"");
        {
          // The reload walk re-parses each kept attribute in place; the loop is 1-based, so aa-1
          // is the slot.
          int stop = fAttributes.Count; for(int aa = 1; aa <= stop; aa++)
          {
            atts = fAttributes[aa - 1] as TElXMLDOMAttr;
            atts.ParseFromStream(Mode, true);
          }
        }
        fLoaded = true;
      }
      else
      {
        while(true)
        {
          // Each pass skips whitespace, then either ends the tag ('/>' is tested before '>' so an
          // empty tag is recognised) or requires a name-start character and parses one attribute.
          Parser().SkipBlank();
          if (Parser().CheckFor("/>", false))
          {
            emptyElem = true;
            break;
          }

          if (Parser().CheckFor(">", false))
            break;

          if (!__Global.isXMLnmtok1(Parser().Last))
            Parser().RaiseExc("TElXMLDOMElement: name expected");

          // A fresh attribute is parsed from the stream; if its parse fails the loop stops and
          // that attribute is not put into the map.
          atts = fOwnerDocument.CreateAttributeNS("", " ");
          if (!atts.SafeParseFromStream(Mode, false))
            break;

          Attributes.SetNamedItemNS(atts);
        }

        {
          // Prefixed attributes are resolved only after the whole tag has been read, so an xmlns
          // declaration that appears later on the same tag is already in the map when
          // GetCurrentNSURI searches it. The xmlns attributes themselves are left as parsed.
          int stop = Attributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
          {
            if (Attributes[aa].Prefix != null && Attributes[aa].Prefix.Length > 0 && Attributes[aa].Prefix != "xmlns")
              Attributes[aa].fNamespaceURI = GetCurrentNSURI(Attributes[aa].Prefix);
          }
        }

        if (!emptyElem)
          ParseInnerXMLFromStream(Mode);
      }
      // Only now is the qualified name split into prefix and local name. The element's namespace
      // is then resolved through the complete attribute map and its ancestors.
      fPrefix = __Global.nsGetPrefix(fNodeName);
      fNodeName = __Global.nsGetLocalName(fNodeName);
      fNamespaceURI = GetCurrentNSURI(fPrefix);
      // fPosInStream and fLenInStream together locate the element's whole text in the input,
      // including its children and end tag.
      fLenInStream = (int)(Parser().LastPos - fPosInStream);
      SBUtils.__Global.SetLength(ref fRawData, 0);
      fLoaded = true;
      result = true;
    }
    else
      result = false;
    
    return result;
  }

  /// <summary>
  /// Writes the element, its attributes and its children through Parser().Write. Unless fExclCanon
  /// is set, it first adds xmlns declarations for its own prefix and for prefixed attributes whose
  /// namespace is not in scope; this changes the live attribute list. Methods 0 and 5 write
  /// attributes in stored order and use '/&gt;' for an empty element. Every other method writes a
  /// sorted list that includes DTD default attributes, drops redundant xmlns declarations and
  /// always writes a separate end tag.
  /// </summary>
  protected  internal override void InternalSaveToStream (short aMethod)
  {
    int cI;
    int cI1;
    TElXMLDOMNode p;
    if (!fExclCanon)
    {
      if (GetCurrentNSURI(fPrefix) != fNamespaceURI)
        SetAttributeNS("", "xmlns:" + fPrefix, fNamespaceURI);

      {
        int stop = fAttributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
        {
          string s = fAttributes[aa].Prefix;
          // The HasAttribute guard keeps an existing declaration of that prefix on this element
          // from being overwritten.
          if (s != null && s.Length > 0 && s != "xmlns" && GetCurrentNSURI(s) != fAttributes[aa].NamespaceURI && !HasAttribute("xmlns:" + s))
            SetAttributeNS("", "xmlns:" + s, fAttributes[aa].NamespaceURI);
        }
      }
    }

    if (aMethod == 0 || aMethod == 5)
    {
      // Children are written recursively with the same method, so one call renders the whole
      // subtree.
      Parser().Write("<" + GetFQNodeName());
      cI = fAttributes.Count;
      for(cI1 = 1; cI1 <= cI; cI1++)
      {
        Parser().Write(" ");
        (fAttributes[cI1 - 1] as TElXMLDOMAttr).SafeSaveToStream(aMethod);
      }

      if (HasChildNodes())
      {
        Parser().Write(">");
        p = fFirstChild;
        while(true)
        {
          if (p == null)
            break;

          p.SafeSaveToStream(aMethod);
          p = p.NextSibling;
        }
        Parser().Write("</" + GetFQNodeName() + ">");
      }
      else
        Parser().Write("/>");
      
      return;
    }

    Parser().Write("<" + GetFQNodeName());
    // sorted_atts gathers the element's own attributes plus the DTD defaults created below;
    // defaulted_atts holds only those defaults.
    ArrayList sorted_atts = new ArrayList();
    ArrayList defaulted_atts = new ArrayList();
    {
      int stop = fAttributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
        sorted_atts.Add(fAttributes[aa]);
    }

    if (fOwnerDocument.DocumentType != null)
    {
      ArrayList def_atts = fOwnerDocument.DocumentType.fDefAttrs;
      {
        int stop = def_atts.Count - 1; for(int aa = 0; aa <= stop; aa++)
        {
          // A DTD default is added only when its declaration names this element and the element
          // lacks that attribute. For example, a default lang for element p is written for <p> but
          // not for <p lang='fr'>. The match uses fNodeName, which after parsing is the local
          // name.
          if (fNodeName == (def_atts[aa] as TDefaultAttribute).ElementName && !HasAttribute((def_atts[aa] as TDefaultAttribute).AttributeName))
          {
            TElXMLDOMAttr a = fOwnerDocument.CreateAttribute((def_atts[aa] as TDefaultAttribute).AttributeName);
            a.Value = (def_atts[aa] as TDefaultAttribute).Value;
            sorted_atts.Add(a);
            defaulted_atts.Add(a);
          }
        }
      }
    }

    // TAttCmp gives the canonical order, and the sort covers real and defaulted attributes
    // together, so the defaults land in their sorted place.
    sorted_atts.Sort(new TAttCmp());
    {
      int stop = sorted_atts.Count; for(int aa = 1; aa <= stop; aa++)
      {
        TElXMLDOMAttr aAttr = (TElXMLDOMAttr)(sorted_atts[aa - 1]);
        // An xmlns declaration is left out when IsRedundantNSDeclaration finds the same binding on
        // the nearest ancestor that declares that name.
        if (aAttr.Prefix == "xmlns" && IsRedundantNSDeclaration(aAttr.GetFQNodeName(), aAttr.NodeValue))
          continue;


        Parser().Write(" ");
        aAttr.SafeSaveToStream(aMethod);
      }
    }

    object defaultedObj = defaulted_atts;
    SBUtils.__Global.FreeAndNil(ref defaultedObj);
    defaulted_atts = (ArrayList)(defaultedObj);
    object sortedObj = sorted_atts;
    SBUtils.__Global.FreeAndNil(ref sortedObj);
    sorted_atts = (ArrayList)(sortedObj);
    Parser().Write(">");
    if (HasChildNodes())
    {
      p = fFirstChild;
      while(true)
      {
        if (p == null)
          break;

        p.SafeSaveToStream(aMethod);
        p = p.NextSibling;
      }
    }
    Parser().Write("</" + GetFQNodeName() + ">");
  }

  /// <summary>
  /// Rebinds the prefixes of this element and its non-xmlns attributes so that each prefix resolves
  /// to the node's namespace in the current scope. When the namespace is set but the prefix
  /// resolves to something else, the element prefers the empty prefix if that already resolves to
  /// the namespace. Otherwise it searches from this element up through its ancestors for an xmlns
  /// declaration binding the namespace, and keeps its old prefix if none is found. When the
  /// namespace is empty or already matches, the namespace is taken from the prefix instead. With
  /// Deep set, every descendant element is processed the same way.
  /// </summary>
  protected  internal void UpdatePrefix (bool Deep)
  {
    if (fDisablePrefixUpdate)
      return;

    string m = GetCurrentNSURI(fPrefix);
    if (fNamespaceURI != null && fNamespaceURI.Length > 0 && m != fNamespaceURI)
    {
      if (GetCurrentNSURI("") == fNamespaceURI)
        fPrefix = "";
      else
      {
        TElXMLDOMElement xel = this;
        string s0 = fPrefix;
        while(true)
        {
          if (!(xel != null && xel.NodeType == 1))
            break;

          string error = "";
          bool found = false;
          {
            int stop = xel.fAttributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
            {
              // A candidate must bind the wanted namespace, and its prefix must still resolve to
              // that namespace from this element, so a declaration shadowed by a nearer one is
              // rejected.
              if (xel.fAttributes[aa].Prefix == "xmlns" && xel.fAttributes[aa].NodeValue == fNamespaceURI && (GetCurrentNSURI(xel.fAttributes[aa].LocalName)) == fNamespaceURI)
              {
                error = xel.fAttributes[aa].LocalName;
                found = true;
                break;
              }
            }
          }

          if (found)
          {
            s0 = error;
            break;
          }

          xel = xel.ParentNode as TElXMLDOMElement;
        }

        fPrefix = s0;
      }
    }
    else
      fNamespaceURI = m;

    {
      int stop = fAttributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
      {
        // This test reduces to a prefix other than 'xmlns', since a null or empty prefix also
        // differs from it; namespace declarations themselves are never rebound.
        if ((fAttributes[aa].fPrefix == null || fAttributes[aa].fPrefix.Length == 0) || fAttributes[aa].fPrefix != "xmlns")
        {
          string pfx = fAttributes[aa].fPrefix;
          // An unprefixed attribute counts as having no namespace, so if it carries one, the
          // search below tries to give it a prefix.
          if (pfx != null && pfx.Length > 0)
            m = GetCurrentNSURI(pfx);
          else
            m = "";

          if (fAttributes[aa].fNamespaceURI != null && fAttributes[aa].fNamespaceURI.Length > 0 && m != fAttributes[aa].fNamespaceURI)
          {
            TElXMLDOMElement xel = this;
            while(true)
            {
              if (!(xel != null && xel.NodeType == 1))
                break;

              string error = "";
              bool found = false;
              {
                int stop2 = xel.fAttributes.Count - 1; for(int bb = 0; bb <= stop2; bb++)
                {
                  // Unlike the element search, a declaration must have a non-empty local name
                  // here, so an attribute is never given the empty prefix.
                  if ((xel.fAttributes[bb].Prefix == "xmlns" && xel.fAttributes[bb].NodeValue == fAttributes[aa].fNamespaceURI) && xel.fAttributes[bb].LocalName != null && xel.fAttributes[bb].LocalName.Length > 0 && (GetCurrentNSURI(xel.fAttributes[bb].LocalName)) == fAttributes[aa].fNamespaceURI)
                  {
                    error = xel.fAttributes[bb].LocalName;
                    found = true;
                    break;
                  }
                }
              }

              if (found)
              {
                pfx = error;
                break;
              }

              xel = xel.ParentNode as TElXMLDOMElement;
            }
            fAttributes[aa].fPrefix = pfx;
          }
          else
            fAttributes[aa].fNamespaceURI = m;
        }
      }
    }

    if (Deep)
    {
      TElXMLDOMNode p = FirstChild;
      while(true)
      {
        if (p == null)
          break;
        
        if (p.NodeType == 1)
          (p as TElXMLDOMElement).UpdatePrefix(true);
        
        p = p.NextSibling;
      }
    }
  }

  protected  internal override TElXMLDOMNamedNodeMap GetAttributes ()
  {
    return fAttributes;
  }

  /// <summary>
  /// Serializes the children only, without this element's own tags. It points the parser's output
  /// codec at a fresh string codec, saves each child with method 0, and reads back the collected
  /// text. The parser is created on demand and kept afterwards, and the output codec is set to null
  /// at the end.
  /// </summary>
  protected  internal string GetInnerXML ()
  {
    string result;
    // With no children, the result is empty and the parser is not touched.
    if (!HasChildNodes())
    {
      result = "";
      return result;
    }

    if (fOwnerDocument.fParser == null)
      fOwnerDocument.fParser = new TElXMLParser(OwnerDocument, false, "", false);
      
    SBXMLCharsets.TElXMLStringCodec enc = new SBXMLCharsets.TElXMLStringCodec();
    fOwnerDocument.fParser.fOEnc = enc;

    TElXMLDOMNode p = fFirstChild;
    while(true)
    {
      if (p == null)
        break;
      
      p.InternalSaveToStream(0);
      p = p.NextSibling;
    }

    result = enc.Data;
    fOwnerDocument.fParser.fOEnc = null;
    object encObj = enc;
    SBUtils.__Global.FreeAndNil(ref encObj);
    enc = (SBXMLCharsets.TElXMLStringCodec)(encObj);
    
    return result;
  }

  /// <summary>
  /// Replaces the children by parsing Value as content. It drops the current child chain, swaps the
  /// document's input codec for a string codec holding Value, parses from position 0 with
  /// ParseInnerXMLFromStream, and then puts the old codec back. The earlier parser position is
  /// restored only when an input codec existed before, and a parser created just for this call is
  /// freed at the end. A null or empty Value leaves the element with no children.
  /// </summary>
  protected  internal void SetInnerXML (string Value)
  {
    if (HasChildNodes())
    {
      fFirstChild = null;
      fLastChild = null;
    }

    if (Value == null || Value.Length == 0)
      return;

    bool needfree;
    if (fOwnerDocument.fParser == null)
    {
      fOwnerDocument.fParser = new TElXMLParser(OwnerDocument, false, "", false);
      needfree = true;
    }
    else
      needfree = false;

    SBXMLCharsets.TElXMLStringCodec enc = new SBXMLCharsets.TElXMLStringCodec();
    enc.Data = Value;
    SBXMLCharsets.TElXMLCodec oldiEnc = fOwnerDocument.fEnc;
    // The position is saved before the swap, so reading of the document's own input can resume at
    // the same place.
    int pos = (int)Parser().LastPos;
    fOwnerDocument.fEnc = enc;
    Parser().sPos = 0;
    Parser().NextChar();
    // Mode 7 is passed down to every child parse.
    ParseInnerXMLFromStream(7);
    fOwnerDocument.fEnc = oldiEnc;
    object encObj = enc;
    SBUtils.__Global.FreeAndNil(ref encObj);
    enc = (SBXMLCharsets.TElXMLStringCodec)(encObj);
    if (oldiEnc != null)
    {
      Parser().sPos = pos;
      Parser().NextChar();
    }

    if (needfree)
    {
      object parserObj = fOwnerDocument.fParser;
      SBUtils.__Global.FreeAndNil(ref parserObj);
      fOwnerDocument.fParser = (TElXMLParser)(parserObj);
    }
  }

  /// <summary>
  /// An empty separator joins the text of nested elements with nothing between them.
  /// </summary>
  protected  internal string GetTextContent ()
  {
    return InnerText("");
  }

  /// <summary>
  /// Removes the children one at a time from the end through RemoveChild, then adds Value as text
  /// through AddTextToXMLElement.
  /// </summary>
  protected  internal void SetTextContent (string Value)
  {
    while(true)
    {
      if (fLastChild == null)
        break;
      
      RemoveChild(fLastChild);
    }

    SBXMLUtils.__Global.AddTextToXMLElement(Value, this);
  }

  /// <summary>
  /// Creates the copy in aCloneOwner and copies the name, prefix and namespace fields directly.
  /// Attributes are always cloned deeply, even when Deep is false; Deep controls only the element's
  /// children.
  /// </summary>
  public override TElXMLDOMNode CloneNode (bool Deep, TElXMLDOMDocument aCloneOwner)
  {
    TElXMLDOMNode result = new TElXMLDOMElement(aCloneOwner);
    (result as TElXMLDOMElement).fPrefix = fPrefix;
    (result as TElXMLDOMElement).fNamespaceURI = fNamespaceURI;
    (result as TElXMLDOMElement).fNodeName = fNodeName;
    {
      int stop = fAttributes.Count; for(int aa = 1; aa <= stop; aa++)
        (result as TElXMLDOMElement).fAttributes.Add(fAttributes[aa - 1].CloneNode(true, aCloneOwner));
    }

    if (Deep)
      CloneChildren(result, aCloneOwner);
    return result;
  }

  /// <summary>
  /// Removes only the first attribute whose NodeName equals aName, then decrements fRelativeIndex
  /// of each later attribute so every index again equals its slot. Removing slot 1 of three moves
  /// the old slot 2 to index 1. When nothing matches, nothing changes.
  /// </summary>
  public void RemoveAttribute (string aName)
  {
    {
      int stop = fAttributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
      {
        if (fAttributes[aa].NodeName == aName)
        {
          fAttributes.RemoveAt(aa);
          {
            int stop2 = fAttributes.Count - 1; for(int bb = aa; bb <= stop2; bb++)
            {
              --fAttributes[bb].fRelativeIndex;
            }
          }
          break;
        }
      }
    }
  }

  /// <summary>
  /// A linear search by NodeName: the first match wins, and null is returned when there is none.
  /// </summary>
  public TElXMLDOMAttr GetAttributeNode (string aName)
  {
    TElXMLDOMAttr result = null;
    {
      int stop = fAttributes.Count; for(int aa = 1; aa <= stop; aa++)
      {
        if (fAttributes[aa - 1].NodeName == aName)
        {
          result = fAttributes[aa - 1] as TElXMLDOMAttr;
          break;
        }
      }
    }

    return result;
  }

  /// <summary>
  /// Matches by NodeName. On a match, the new node takes the old node's slot and index, the old
  /// node gets index 0 and is returned. Otherwise the node is appended with an index equal to the
  /// old count, and null is returned.
  /// </summary>
  public TElXMLDOMAttr SetAttributeNode (TElXMLDOMAttr aNewAttr)
  {
    {
      int stop = fAttributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
      {
        if (fAttributes[aa].NodeName == aNewAttr.NodeName)
        {
          TElXMLDOMAttr result = (fAttributes[aa]) as TElXMLDOMAttr;
          fAttributes[aa] = aNewAttr;
          aNewAttr.fRelativeIndex = aa;
          result.fRelativeIndex = 0;
          return result;
        }
      }
    }

    aNewAttr.fRelativeIndex = fAttributes.Count;
    fAttributes.Add(aNewAttr);
    return null;
  }

  /// <summary>
  /// Matches by reference, not by name, so a different node with the same name is not removed; null
  /// is returned when aOldAttr is not in the list.
  /// </summary>
  public TElXMLDOMAttr RemoveAttributeNode (TElXMLDOMAttr aOldAttr)
  {
    TElXMLDOMAttr result = null;
    {
      int stop = fAttributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
      {
        TElXMLDOMNode b = fAttributes[aa];
        if (b == aOldAttr)
        {
          fAttributes.RemoveAt(aa);
          result = b as TElXMLDOMAttr;
          {
            int stop2 = fAttributes.Count - 1; for(int bb = aa; bb <= stop2; bb++)
            {
              --fAttributes[bb].fRelativeIndex;
            }
          }
          result.fRelativeIndex = 0;
          break;
        }
      }
    }
    return result;
  }

  public TElXMLDOMNodeList GetElementsByTagName (string aName)
  {
    return new TElXMLDOMNodeList(this, aName, false);
  }

  public override bool HasAttributes ()
  {
    return fAttributes.Count > 0;
  }

  /// <summary>
  /// Passing ParentNode selects the node overload, so the inherited namespace and xml:* scope
  /// starts at the parent.
  /// </summary>
  public override string GetOuterXMLCanonical (short aMethod)
  {
    return GetOuterXMLCanonical(aMethod, ParentNode);
  }

  /// <summary>
  /// Only methods 3 and 4 use the prefix list; other methods fall back to the node overload. The
  /// list holds space-separated prefixes, with '#default' meaning the empty prefix. The element is
  /// deep-cloned, ancestor declarations for listed prefixes are copied onto the clone, every
  /// unlisted xmlns declaration is stripped throughout the clone, and
  /// PrepareExclusiveNSDeclarations adds back only the declarations each element needs.
  /// </summary>
  public override string GetOuterXMLCanonical (short aMethod, string InclNSPrefixList)
  {
    if (aMethod != 3 && aMethod != 4)
    {
      string result = GetOuterXMLCanonical(aMethod);
      return result;
    }

    if (InclNSPrefixList == null || InclNSPrefixList.Length == 0)
      InclNSPrefixList = "";
    else
      InclNSPrefixList = SBUtils.__Global.Trim(InclNSPrefixList);
    int cI;
    // The array is sized as the count of spaces plus one, which is an upper bound on the number of
    // items. For example, 'a  b a' gives size 4 but ends as ['a','b'] after the SetLength below,
    // because the doubled space and the duplicate add nothing.
    if (InclNSPrefixList != null && InclNSPrefixList.Length > 0)
    {
      cI = 1;
      {
        int stop = InclNSPrefixList.Length - 1; for(int aa = 0; aa <= stop; aa++)
        {
          if (InclNSPrefixList[aa] == ' ')
            cI++;
        }
      }
    }
    else
      cI = 0;

    string[] prefixes = new string[cI];
    if (InclNSPrefixList != null && InclNSPrefixList.Length > 0)
    {
      cI = 0;
      while(true)
      {
        if (!(InclNSPrefixList != null && InclNSPrefixList.Length > 0))
          break;
        
        int i_idx = 0;
        while(true)
        {
          if (!(i_idx <= InclNSPrefixList.Length - 1 && InclNSPrefixList[i_idx] != ' '))
            break;
          
          i_idx++;
        }
        // Each pass takes the text before the first space as one item and keeps the trimmed rest
        // for the next pass.
        string item = InclNSPrefixList.Substring(0, i_idx - 0).Trim();
        if (i_idx < InclNSPrefixList.Length)
          InclNSPrefixList = InclNSPrefixList.Substring(i_idx - 0 + 1, InclNSPrefixList.Length - 1 - i_idx).Trim();
        else
          InclNSPrefixList = "";

        if (item.Length == 0)
          continue;

        // '#default' is stored as the empty prefix, matching the empty local name that
        // SetAttributeNS gives a bare 'xmlns' declaration.
        if (item == "#default")
          item = "";
        
        bool duplicate = false;
        int stop = cI - 1; for(int aa = 0; aa <= stop; aa++)
        {
          if (prefixes[aa] == item)
          {
            duplicate = true;
            break;
          }
        }

        if (!duplicate)
        {
          prefixes[cI] = item;
          ++cI;
        }
      }
      SBUtils.__Global.SetLength(ref prefixes, cI);
    }

    // The clone is what gets modified, so the live tree keeps its declarations.
    TElXMLDOMNode p = ((TElXMLDOMNode)(CloneNode(true)));
    // A listed prefix declared on an ancestor is in scope at the apex and is rendered there, as in
    // inclusive C14N (the nearest declaration wins). Prefix updating stays off while they are added;
    // PrepareExclusiveNSDeclarations switches it back on.
    (p as TElXMLDOMElement).fDisablePrefixUpdate = true;
    // A declaration that already exists on the clone's root also blocks the copy.
    for (TElXMLDOMElement e = ParentNode as TElXMLDOMElement; e != null; e = e.ParentNode as TElXMLDOMElement)
      for (int aa = 0; aa < e.fAttributes.Count; aa++)
        if (e.fAttributes[aa].Prefix == "xmlns" && Array.IndexOf(prefixes, e.fAttributes[aa].LocalName) >= 0 && (p as TElXMLDOMElement).GetAttributeNode(e.fAttributes[aa].GetFQNodeName()) == null)
          (p as TElXMLDOMElement).SetAttributeNS("", e.fAttributes[aa].GetFQNodeName(), e.fAttributes[aa].NodeValue);
    // Stripping runs before preparing, so the declarations added by the preparation are the only
    // unlisted ones left.
    RemoveExcludedNSDeclarations(p as TElXMLDOMElement, prefixes);
    PrepareExclusiveNSDeclarations(p as TElXMLDOMElement, prefixes);
    
    try
    {
      string result;
      // Method 3 is rendered with method 1 and method 4 with method 2. fExclCanon, set on each
      // clone element, keeps that rendering from adding inclusive declarations back.
      if (aMethod == 3)
        result = p.GetOuterXMLCanonical(1);
      else
        result = p.GetOuterXMLCanonical(2);
      // The document element comes with the comments and processing instructions before and after
      // it, as in the inclusive form.
      for (TElXMLDOMNode n = (ParentNode != null && ParentNode.NodeType == 9) ? PreviousSibling : null; n != null; n = n.PreviousSibling)
        if (n.NodeType == 7 || n.NodeType == 8)
          result = n.GetOuterXMLCanonical(aMethod) + result;
      for (TElXMLDOMNode n = (ParentNode != null && ParentNode.NodeType == 9) ? NextSibling : null; n != null; n = n.NextSibling)
        if (n.NodeType == 7 || n.NodeType == 8)
          result = result + n.GetOuterXMLCanonical(aMethod);
    
      return result;
    }
    finally
    {
      // The finally block frees the clone whether rendering returns or throws.
      object nodeObj = p;
      SBUtils.__Global.FreeAndNil(ref nodeObj);
      p = (TElXMLDOMNode)(nodeObj);
    }
  }

  /// <summary>
  /// Gives the inclusive canonical form and the plain output; methods 3 and 4 go to the exclusive
  /// overload with an empty list. Otherwise output goes to a string codec. Outside methods 0 and 5,
  /// and when not exclusive, it deep-clones this element and copies onto the clone every xmlns
  /// declaration plus the nearest xml:base, xml:lang and xml:space from ReferenceNode upward, DTD
  /// defaults included. It then settles the prefixes and writes the clone, surrounded by the
  /// comments and processing instructions around a document element. Missing declarations are also
  /// added to the live subtree and to each visited ancestor.
  /// </summary>
  public string GetOuterXMLCanonical (short aMethod, TElXMLDOMNode ReferenceNode)
  {
    if (aMethod == 3 || aMethod == 4)
    {
      return GetOuterXMLCanonical(aMethod, "");
    }

    if (ReferenceNode == null)
      ReferenceNode = ParentNode;
    if (fOwnerDocument.fParser == null)
      fOwnerDocument.fParser = new TElXMLParser(OwnerDocument, false, "", false);
      
    SBXMLCharsets.TElXMLStringCodec enc = new SBXMLCharsets.TElXMLStringCodec();
    fOwnerDocument.fParser.fOEnc = enc;

    if (!fExclCanon)
      AddNSDeclarations(this, true);
    if (aMethod != 0 && aMethod != 5 && !fExclCanon)
    {
      TElXMLDOMElement copy = (TElXMLDOMElement)(CloneNode(true));
      string xml_base = "";
      string xml_lang = "";
      string xml_space = "";
      TElXMLDOMNode n = ReferenceNode;
      while(true)
      {
        if (!(n != null && n.NodeType == 1))
          break;
        TElXMLDOMElement e = (TElXMLDOMElement)(n);
        AddNSDeclarations(e, false);
        {
          int stop = e.fAttributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
          {
            TElXMLDOMAttr x = e.fAttributes[aa] as TElXMLDOMAttr;
            // Ancestors are visited nearest first, and an xmlns declaration is copied only if the
            // clone lacks that name, so the nearest binding of each prefix wins; the empty checks
            // likewise keep the nearest xml:* value.
            if (x.Prefix == "xmlns" && copy.GetAttributeNode(x.GetFQNodeName()) == null)
              copy.SetAttributeNS("", x.GetFQNodeName(), x.NodeValue);
            else
            if (x.Prefix == "xml")
            {
              if (x.LocalName == "base" && ((xml_base == null || xml_base.Length == 0)))
                xml_base = x.NodeValue;
              if (x.LocalName == "lang" && ((xml_lang == null || xml_lang.Length == 0)))
                xml_lang = x.NodeValue;
              if (x.LocalName == "space" && ((xml_space == null || xml_space.Length == 0)))
                xml_space = x.NodeValue;
            }
          }
        }

        if (fOwnerDocument.DocumentType != null)
        {
          ArrayList def_atts = fOwnerDocument.DocumentType.fDefAttrs;
          {
            int stop = def_atts.Count - 1; for(int aa = 0; aa <= stop; aa++)
            {
              // A DTD default counts only if neither the ancestor nor the clone already has the
              // attribute. A default xmlns declaration goes straight onto the clone, and an xml:*
              // default fills only a value that is still empty.
              if (e.NodeName == (def_atts[aa] as TDefaultAttribute).ElementName && !e.HasAttribute((def_atts[aa] as TDefaultAttribute).AttributeName) && !copy.HasAttribute((def_atts[aa] as TDefaultAttribute).AttributeName))
              {
                string pfx = SBXMLCore.__Global.nsGetPrefix((def_atts[aa] as TDefaultAttribute).AttributeName);
                if (pfx == "xmlns")
                  copy.SetAttributeNS("", (def_atts[aa] as TDefaultAttribute).AttributeName, (def_atts[aa] as TDefaultAttribute).Value);
                else
                if (pfx == "xml")
                {
                  pfx = SBXMLCore.__Global.nsGetLocalName((def_atts[aa] as TDefaultAttribute).AttributeName);
                  if (pfx == "base" && ((xml_base == null || xml_base.Length == 0)))
                    xml_base = (def_atts[aa] as TDefaultAttribute).Value;
                  if (pfx == "lang" && ((xml_lang == null || xml_lang.Length == 0)))
                    xml_lang = (def_atts[aa] as TDefaultAttribute).Value;
                  if (pfx == "space" && ((xml_space == null || xml_space.Length == 0)))
                    xml_space = (def_atts[aa] as TDefaultAttribute).Value;
                }
              }
            }
          }
        }

        n = n.ParentNode;
      }

      // prefixes are settled once the copy holds the declarations in scope
      copy.UpdatePrefix(true);
      // The inherited xml:* values are added only to the clone's root, and only when it lacks
      // them, so the element's own values take precedence.
      if (xml_base != null && xml_base.Length > 0)
        AddAttributeIfMissing(copy, false, "xml:base", xml_base);
      if (xml_lang != null && xml_lang.Length > 0)
        AddAttributeIfMissing(copy, false, "xml:lang", xml_lang);
      if (xml_space != null && xml_space.Length > 0)
        AddAttributeIfMissing(copy, false, "xml:space", xml_space);

      // Runs again on the clone after UpdatePrefix, over all its descendants, so any namespace
      // still not in scope in the copy gets a declaration.
      AddNSDeclarations(copy, true);

      n = null;
      // Only for the document element, whose parent is of type 9 (the document). Nodes before it
      // are scanned up to the element, comments (8) and processing instructions (7) among them are
      // written, and n is left on the node after the element for the trailing pass.
      if (ParentNode != null && ParentNode.NodeType == 9)
      {
        n = ParentNode.FirstChild;
        while(true)
        {
          if (!(n != null && n.NodeType != 1))
            break;
          
          if (n.NodeType == 8)
            n.InternalSaveToStream(aMethod);
          else
          if (n.NodeType == 7)
            n.InternalSaveToStream(aMethod);
          n = n.NextSibling;
        }
        if (n.NodeType == 1)
          n = n.NextSibling;
      }

      copy.InternalSaveToStream(aMethod);
      object copyObj = copy;
      SBUtils.__Global.FreeAndNil(ref copyObj);
      copy = (TElXMLDOMElement)(copyObj);

      while(true)
      {
        if (n == null)
          break;
        
        if (n.NodeType == 8)
          n.InternalSaveToStream(aMethod);
        else
        if (n.NodeType == 7)
          n.InternalSaveToStream(aMethod);
        n = n.NextSibling;
      }
    }
    else
      InternalSaveToStream(aMethod);

    string result = enc.Data;
    fOwnerDocument.fParser.fOEnc = null;
    object encObj = enc;
    SBUtils.__Global.FreeAndNil(ref encObj);
    enc = (SBXMLCharsets.TElXMLStringCodec)(encObj);
    
    return result;
  }

  /// <summary>
  /// Concatenates the data of text and CDATA children in order, reloading unloaded character data
  /// first, and recurses into child elements with Separator on both sides; 'a&lt;b&gt;x&lt;/b&gt;c'
  /// with ',' gives 'a,x,c'. For an entity reference, the five predefined names become their
  /// characters, a name that parses as a non-negative integer becomes the character with that code,
  /// and any other name is written back as '&amp;name;'. Other node kinds add nothing.
  /// </summary>
  public string InnerText ([DefaultParameterValue("")]  string Separator)
  {
    string result = "";
    TElXMLDOMNode p = FirstChild;
    while(true)
    {
      if (p == null)
        break;
      
      if (p.NodeType == 3 || p.NodeType == 4)
      {
        if (!(p as TElXMLDOMCharacterData).Loaded)
          (p as TElXMLDOMCharacterData).ReloadData(4);
        result += (p as TElXMLDOMCharacterData).Data;
      }
      else
      if (p.NodeType == 5)
      {
        string dr = p.NodeValue;
        string x;
        if (dr == "apos")
          x = "'";
        else
        if (dr == "amp")
          x = "&";
        else
        if (dr == "lt")
          x = "<";
        else
        if (dr == "gt")
          x = ">";
        else
        if (dr == "quot")
          x = "\"";
        else
        if (SBUtils.__Global.StrToIntDef(dr, -1) >= 0)
          x = new string((char)(SBUtils.__Global.StrToInt(dr)), 1);
        else
          x = "&" + dr + ";";
        
        result += x;
      }
      else
      if (p.NodeType == 1)
        result += Separator + (p as TElXMLDOMElement).InnerText(Separator) + Separator;

      p = p.NextSibling;
    }

    return result;
  }

  /// <summary>
  /// Matches by NodeName. A missing attribute yields an empty string rather than null, so absent
  /// and empty values look the same; HasAttribute tells them apart.
  /// </summary>
  public string GetAttribute (string aName)
  {
    string result = "";
    {
      int stop = fAttributes.Count; for(int aa = 1; aa <= stop; aa++)
      {
        if (fAttributes[aa - 1].NodeName == aName)
        {
          result = fAttributes[aa - 1].NodeValue;
          break;
        }
      }
    }
    return result;
  }

  /// <summary>
  /// Updates the first attribute with that NodeName in place. Otherwise it creates an attribute
  /// without a namespace, using the whole name as fNodeName, throws EXMLDOMSyntax for an empty
  /// name, and appends it with an index equal to its slot. Unlike SetAttributeNS, it does not split
  /// off a prefix or call UpdatePrefix.
  /// </summary>
  public void SetAttribute (string aName, string aValue)
  {
    {
      int stop = fAttributes.Count; for(int aa = 1; aa <= stop; aa++)
      {
        if (fAttributes[aa - 1].NodeName == aName)
        {
          fAttributes[aa - 1].NodeValue = aValue;
          return;
        }
      }
    }

    TElXMLDOMAttr r = new TElXMLDOMAttr(fOwnerDocument);
    r.fNodeName = aName;
    {
      string s = r.fNodeName;
      if (s == null || s.Length == 0)
        throw new EXMLDOMSyntax("SetAttribute w/ empty name");
    }

    r.NodeValue = aValue;
    r.fRelativeIndex = fAttributes.Count;
    fAttributes.Add(r);
  }

  /// <summary>
  /// Matches on namespace and LocalName, so aName is the local part; an empty string is returned
  /// when there is no match.
  /// </summary>
  public string GetAttributeNS (string aNSURI, string aName)
  {
    string result = "";
    {
      int stop = fAttributes.Count; for(int aa = 1; aa <= stop; aa++)
      {
        TElXMLDOMNode b = fAttributes[aa - 1];
        if (b.NamespaceURI == aNSURI && b.LocalName == aName)
        {
          result = fAttributes[aa - 1].NodeValue;
          break;
        }
      }
    }

    return result;
  }

  /// <summary>
  /// The update path matches on namespace and NodeName, unlike the other NS methods, which use
  /// LocalName. For a new attribute, aName is split into prefix and local name; an empty local name
  /// is allowed only with the xmlns prefix. Both paths end with UpdatePrefix(true), which rebinds
  /// prefixes across the subtree unless fDisablePrefixUpdate is set.
  /// </summary>
  public void SetAttributeNS (string aNSURI, string aName, string aValue)
  {
    {
      int stop = fAttributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
      {
        TElXMLDOMNode a = fAttributes[aa];
        if (a.NamespaceURI == aNSURI && a.NodeName == aName)
        {
          fAttributes[aa].NodeValue = aValue;
          // On update, a default declaration (prefix xmlns with an empty name) also overwrites
          // this element's namespace.
          if (fAttributes[aa].Prefix == "xmlns" && ((fAttributes[aa]).fNodeName == null || (fAttributes[aa]).fNodeName.Length == 0))
            fNamespaceURI = aValue;
          UpdatePrefix(true);
          return;
        }
      }
    }

    TElXMLDOMAttr r = new TElXMLDOMAttr(fOwnerDocument);
    r.fNamespaceURI = aNSURI;
    r.fPrefix = __Global.nsGetPrefix(aName);
    r.fNodeName = __Global.nsGetLocalName(aName);
    r.NodeValue = aValue;
    if ((r.fNodeName == null || r.fNodeName.Length == 0) && r.fPrefix != "xmlns")
      throw new EXMLDOMSyntax("SetAttributeNS w/ empty name");
    // A bare 'xmlns' has no prefix and the local name 'xmlns'; it is turned into prefix xmlns with
    // an empty name, which is the form of a default declaration.
    if ((r.fPrefix == null || r.fPrefix.Length == 0) && r.fNodeName == "xmlns")
    {
      r.fPrefix = r.fNodeName;
      r.fNodeName = "";
    }

    // For example, SetAttributeNS('', 'xmlns', 'u') on an element without a namespace produces
    // prefix xmlns, an empty name and value u, and sets the element's namespace to u; an element
    // that already has a namespace keeps it.
    if (r.fPrefix == "xmlns" && ((r.fNodeName == null || r.fNodeName.Length == 0)) && ((fNamespaceURI == null || fNamespaceURI.Length == 0)))
      fNamespaceURI = r.NodeValue;
    r.fRelativeIndex = fAttributes.Count;
    fAttributes.Add(r);
    UpdatePrefix(true);
  }

  /// <summary>
  /// Removes the first match on namespace and local name, then shifts the indexes of the later
  /// attributes down by one.
  /// </summary>
  public void RemoveAttributeNS (string aNSURI, string aName)
  {
    {
      int stop = fAttributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
      {
        TElXMLDOMNode b = fAttributes[aa];
        if (b.NamespaceURI == aNSURI && b.LocalName == aName)
        {
          fAttributes.RemoveAt(aa);
          {
            int stop2 = fAttributes.Count - 1; for(int bb = aa; bb <= stop2; bb++)
            {
              --fAttributes[bb].fRelativeIndex;
            }
          }
          break;
        }
      }
    }
  }

  public TElXMLDOMAttr GetAttributeNodeNS (string aNSURI, string aName)
  {
    TElXMLDOMAttr result = null;
    {
      int stop = fAttributes.Count; for(int aa = 1; aa <= stop; aa++)
      {
        TElXMLDOMNode b = fAttributes[aa - 1];
        if (b.NamespaceURI == aNSURI && b.LocalName == aName)
        {
          result = fAttributes[aa - 1] as TElXMLDOMAttr;
          break;
        }
      }
    }

    return result;
  }

  /// <summary>
  /// The same replace-or-append contract as SetAttributeNode, but matching on namespace and local
  /// name.
  /// </summary>
  public TElXMLDOMAttr SetAttributeNodeNS (TElXMLDOMAttr aNewAttr)
  {
    {
      int stop = fAttributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
      {
        TElXMLDOMNode b = fAttributes[aa];
        if (b.NamespaceURI == aNewAttr.NamespaceURI && b.LocalName == aNewAttr.LocalName)
        {
          TElXMLDOMAttr result = fAttributes[aa] as TElXMLDOMAttr;
          fAttributes[aa] = aNewAttr;
          aNewAttr.fRelativeIndex = aa;
          result.fRelativeIndex = 0;
          return result;
        }
      }
    }

    aNewAttr.fRelativeIndex = fAttributes.Count;
    fAttributes.Add(aNewAttr);
    return null;
  }

  public TElXMLDOMNodeList GetElementsByTagNameNS (string aNSURI, string aName)
  {
    return new TElXMLDOMNodeList(this, aNSURI, aName, false);
  }

  public bool HasAttribute (string aName)
  {
    return GetAttributeNode(aName) != null;
  }

  public bool HasAttributeNS (string aNSURI, string aName)
  {
    return GetAttributeNodeNS(aNSURI, aName) != null;
  }

  /// <summary>
  /// Resolves a prefix by looking for an attribute named 'xmlns:' plus the prefix on this element,
  /// then on each element ancestor, stopping at the first one found. It returns that attribute's
  /// value, or an empty string when there is none. The prefix xml falls back to the fixed XML
  /// namespace when no declaration gives it a value.
  /// </summary>
  public string GetCurrentNSURI (string s)
  {
    s = "xmlns:" + s;
    string result = "";
    TElXMLDOMElement curel = this;
    TElXMLDOMAttr a = null;
    while(true)
    {
      if (!(curel != null && curel.NodeType == 1 && a == null))
        break;
      
      a = curel.GetAttributeNode(s);
      curel = curel.ParentNode as TElXMLDOMElement;
    }

    if (a != null)
      result = a.NodeValue;
    if ((result == null || result.Length == 0) && s == "xmlns:xml")
      result = "http://www.w3.org/XML/1998/namespace";
    return result;
  }

  public string TextContent
  {
    get
    {
      return GetTextContent();
    }
    
    set
    {
      SetTextContent(value);
    }
  }
  public string InnerXML
  {
    get
    {
      return GetInnerXML();
    }
    
    set
    {
      SetInnerXML(value);
    }
  }
  /// <summary>
  /// A string indexer over GetAttribute and SetAttribute; reading a missing name yields an empty
  /// string.
  /// </summary>
  [IndexerName("AttribStrings")]
  public string this[string Name]
  {
    get
    {
      return GetAttribute(Name);
    }
    
    set
    {
      SetAttribute(Name, value);
    }
  }

  [System.Runtime.CompilerServices.SpecialName]
  public string get_AttribStringsDefault (string Name)
  {
    return GetAttribute(Name);
  }
  [System.Runtime.CompilerServices.SpecialName]
  public void set_AttribStringsDefault (string Name, string value)
  {
    SetAttribute(Name, value);
  }

  /// <summary>
  /// Declares on Element any namespace that its own prefix or a prefixed attribute needs but that
  /// is not resolvable in scope; with ProcessChilds it recurses into child elements. Each
  /// SetAttributeNS also runs UpdatePrefix, so prefixes can change during the loop. The loop bound
  /// is taken once, so declarations appended during the loop are not scanned themselves.
  /// </summary>
  private void AddNSDeclarations (TElXMLDOMElement Element, bool ProcessChilds)
  {
    if (Element.GetCurrentNSURI(Element.Prefix) != Element.NamespaceURI)
      Element.SetAttributeNS("", "xmlns:" + Element.Prefix, Element.NamespaceURI);
    {
      int stop = Element.fAttributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
      {
        string pfx = Element.Attributes[aa].Prefix;
        if (pfx != null && pfx.Length > 0 && pfx != "xmlns" && Element.GetCurrentNSURI(pfx) != (Element.Attributes[aa]).NamespaceURI && !(Element.HasAttribute("xmlns:" + pfx)))
          Element.SetAttributeNS("", "xmlns:" + pfx, Element.Attributes[aa].NamespaceURI);
      }
    }

    if (ProcessChilds)
    {
      TElXMLDOMNode p2 = Element.FirstChild;
      while(true)
      {
        if (p2 == null)
          break;
        
        if (p2.NodeType == 1)
          AddNSDeclarations(p2 as TElXMLDOMElement, ProcessChilds);
        p2 = p2.NextSibling;
      }
    }
  }

  /// <summary>
  /// Sets FQName only where the element lacks it, so an existing value is never overwritten; with
  /// ProcessChilds it applies to every descendant element.
  /// </summary>
  private void AddAttributeIfMissing (TElXMLDOMElement Element, bool ProcessChilds, string FQName, string Value)
  {
    if (Element.GetAttributeNode(FQName) == null)
      Element.SetAttributeNS("", FQName, Value);
    if (ProcessChilds)
    {
      TElXMLDOMNode p2 = Element.FirstChild;
      while(true)
      {
        if (p2 == null)
          break;
        
        if (p2.NodeType == 1)
          AddAttributeIfMissing(p2 as TElXMLDOMElement, ProcessChilds, FQName, Value);
        p2 = p2.NextSibling;
      }
    }
  }

  /// <summary>
  /// Strips every xmlns declaration whose local name is not in Prefixes, over the whole subtree.
  /// The loop runs from the last attribute down, so a removal does not shift the attributes still
  /// to be visited. A null Prefixes counts as empty, and a declaration with an empty local name
  /// survives only if the empty prefix is listed.
  /// </summary>
  private void RemoveExcludedNSDeclarations (TElXMLDOMElement Element, string[] Prefixes)
  {
    {
      int stop1 = 0; for(int aa = Element.Attributes.Count - 1; aa >= stop1; aa--)
      {
        if (Element.Attributes[aa].Prefix == "xmlns")
        {
          bool found = false;
          string b = Element.Attributes[aa].LocalName;
          {
            int stop = ((Prefixes != null) ? (Prefixes.Length) : 0) - 1; for(int bb = 0; bb <= stop; bb++)
            {
              if (Prefixes[bb] == b)
              {
                found = true;
                break;
              }
            }
          }

          if (!found)
            Element.RemoveAttribute(Element.Attributes[aa].GetFQNodeName());
        }
      }
    }

    TElXMLDOMNode p2 = Element.FirstChild;
    while(true)
    {
      if (p2 == null)
        break;
      
      if (p2.NodeType == 1)
        RemoveExcludedNSDeclarations(p2 as TElXMLDOMElement, Prefixes);
      p2 = p2.NextSibling;
    }
  }

  /// <summary>
  /// For every element of the clone, declares the namespace of its own prefix and of each prefixed
  /// attribute when that namespace is not in scope. Prefixes in the inclusive list are skipped for
  /// attributes because their declarations were kept, but an element's own inclusive prefix whose
  /// declaration lay outside the subtree is still declared. Prefix updating is paused while
  /// declarations are added, so SetAttributeNS cannot rename prefixes mid-loop. It is switched back on before recursing
  /// into the children.
  /// </summary>
  private void PrepareExclusiveNSDeclarations (TElXMLDOMElement Element, string[] Prefixes)
  {
    TElXMLDOMNode p2;
    // fExclCanon set here is what later makes InternalSaveToStream skip adding inclusive
    // declarations for this element.
    Element.fExclCanon = true;
    Element.fDisablePrefixUpdate = true;
    if (Element.GetCurrentNSURI(Element.Prefix) != Element.NamespaceURI)
    {
      bool found = false;
      string b = Element.Prefix;
      {
        int stop = ((Prefixes != null) ? (Prefixes.Length) : 0) - 1; for(int aa = 0; aa <= stop; aa++)
        {
          if (Prefixes[aa] == b)
          {
            found = true;
            break;
          }
        }
      }

      // A kept inclusive declaration would already be in scope here, so a listed prefix reaches
      // this point only when its declaration lay outside the subtree.
      if (!found || !Element.HasAttribute("xmlns:" + b))
        Element.SetAttributeNS("", "xmlns:" + b, Element.NamespaceURI);
    }

    {
      int stop = Element.Attributes.Count - 1; for(int aa = 0; aa <= stop; aa++)
      {
        string pfx = Element.Attributes[aa].Prefix;
        if (pfx != null && pfx.Length > 0 && pfx != "xmlns" && Element.GetCurrentNSURI(pfx) != (Element.Attributes[aa]).NamespaceURI)
        {
          bool found = false;
          {
            int stop2 = ((Prefixes != null) ? (Prefixes.Length) : 0) - 1; for(int bb = 0; bb <= stop2; bb++)
            {
              if (Prefixes[bb] == pfx)
              {
                found = true;
                break;
              }
            }
          }

          if (!found)
            Element.SetAttributeNS("", "xmlns:" + pfx, Element.Attributes[aa].NamespaceURI);
        }
      }
    }

    Element.fDisablePrefixUpdate = false;
    p2 = Element.FirstChild;
    while(true)
    {
      if (p2 == null)
        break;
      
      if (p2.NodeType == 1)
        PrepareExclusiveNSDeclarations(p2 as TElXMLDOMElement, Prefixes);
      p2 = p2.NextSibling;
    }
  }

  /// <summary>
  /// Finds the nearest element ancestor that has an attribute named aName; the declaration is
  /// redundant if that ancestor binds the same value. If no ancestor has it, the result is true
  /// only for an empty value outside exclusive mode, so a top-level xmlns='' is dropped in
  /// inclusive output while xmlns:a='u' is kept.
  /// </summary>
  private bool IsRedundantNSDeclaration (string aName, string NSURI)
  {
    bool result = (NSURI == null || NSURI.Length == 0) && !(fExclCanon);
    TElXMLDOMElement p = ParentNode as TElXMLDOMElement;
    while(true)
    {
      if (!(p != null && p.NodeType == 1))
        break;
      
      if (p.HasAttribute(aName))
      {
        result = p.GetAttribute(aName) == NSURI;
        break;
      }

      p = p.ParentNode as TElXMLDOMElement;
    }

    return result;
  }
}
}
