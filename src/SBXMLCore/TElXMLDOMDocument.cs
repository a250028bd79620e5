/*
 * Implements the document node. It builds a tree by parsing a stream, writes the tree back out
 * with an optional XML declaration, and creates every other node kind bound to this document.
 * Loading drops existing children, sets up a codec over the stream and a TElXMLParser, then runs
 * the parse. ParseFromStream reads the prolog through clo and dispatches on the next markup prefix
 * to child nodes that parse themselves. Saving uses the parser as a writer host, attaching an
 * output codec around SafeSaveToStream and removing it afterwards. The document also looks up its
 * root element, DTD, entities and elements by Id.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBConstants;
using SBXMLDefs;
using SBXMLUtils;
using SBXMLCharsets;

namespace SBXMLCore
{
  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  [ComVisible(true)]
  public class TElXMLDOMDocument : TElXMLDOMNode, IDisposable
  {
    protected internal bool FDisposed;
    protected internal TElXMLDOMImplementation fImplementation;
    /// <summary>
    /// Set to "1.0" by the constructor, but clo resets it to empty before reading. A loaded
    /// document without a declaration therefore writes none on save.
    /// </summary>
    protected internal String FXMLVersion;
    protected internal String FOriginalEncoding;
    protected internal String StylesheetType;
    protected internal String StylesheetHRef;
    /// <summary>
    /// -1 means no standalone attribute, 0 means "no" and 1 means "yes". The attribute is written
    /// only when the value is above -1.
    /// </summary>
    protected internal int FStandAlone;
    /// <summary>
    /// Input codec over the source stream. clo replaces it with a codec for the declared encoding.
    /// </summary>
    protected internal TElXMLCodec fEnc;
    // data stream parser
    protected internal TElXMLParser fParser;
    // default parsing namespace context
    protected internal TElXMLNamespaceMap FDefaultNSMap;
    // xml namspace attribute
    protected internal TElXMLDOMAttr FXmlNS;

    /// <summary>
    /// With aReload set, the existing children are reread. Otherwise the prolog is consumed first,
    /// and the loop takes one top-level construct at a time until the parser reports end of stream.
    /// </summary>
    protected internal override bool ParseFromStream(short Mode, bool aReload)
    {
      bool Result = false;
      TElXMLDOMDocument self = this;
      TElXMLDOMNode node = null;
      if (aReload)
          self.ReloadChildrenFromStream(Mode);
      else
      {
          // clo reads the optional <?xml ...?> declaration, which has to precede every other
          // child.
          self.clo();
          bool dtdParsed = false;
          while (!self.Parser().sEOF())
          {
            // At most one DOCTYPE is accepted, and a second raises an error. It is appended and
            // the loop continues directly, because it has already parsed itself.
            if (self.Parser().CheckFor("<!DOCTYPE", true))
            {
              if (dtdParsed)
                self.Parser().RaiseExc("TElXMLDOMDocument: duplicate DTD");
              node = new TElXMLDOMDocumentType(this);
              if (!node.ParseFromStream(Mode, false))
              {
                object __tmp;
                __tmp = (TElXMLDOMDocumentType)node;
                SBUtils.__Global.FreeAndNil(ref __tmp);
                node = __tmp as TElXMLDOMNode;
                self.Parser().RaiseExc("TElXMLDOMDocument: DTD parsing error");
              }
              dtdParsed = true;
              AppendChild(node);
              continue;
            }
            else if (self.Parser().CheckFor("<?", true))
              node = CreateProcessingInstruction(" ", "");
            else if (self.Parser().CheckFor("<!--", true))
              node = self.CreateComment("");
            else if (self.Parser().CheckFor("<", true))
              node = CreateElementNS("", " ");
            else
            {
              // Anything not starting with "<" must be XML whitespace, kept as a text node. An
              // empty run means non-blank character data at top level, which is an error.
              String s = self.Parser().GetWhile(__Global.isXMLblank);
              if (s == null || s.Length == 0)
                self.Parser().RaiseExc("TElXMLDOMDocument: element expected");
              
              AppendChild(fOwnerDocument.CreateTextNode(s));
              continue;
            }
            // A node that fails to parse is released before the error is raised, so it never joins
            // the tree.
            if (!node.ParseFromStream(Mode, false))
            {
              object __tmp;
              __tmp = node;
              SBUtils.__Global.FreeAndNil(ref __tmp);
              node = __tmp as TElXMLDOMNode;
              self.Parser().RaiseExc("TElXMLDOMDocument: parsing error");
            }
            AppendChild(node);
          }
      }
      return Result;
    } // ParseFromStream

    // method saves specified node and all nodes belonging to it to
    // stream aStream as XML text.
    protected internal override void InternalSaveToStream(short aMethod)
    {
      // method INTERNAL use ONLY
      TElXMLDOMDocument self = this;
      // An output codec attached by SaveToStream takes precedence and Enc is the fallback. The
      // same choice is made for startup, the declared encoding name and the finish.
      if (self.Parser().fOEnc != null)
        self.Parser().fOEnc.WriteStartup();
      else
        self.Enc.WriteStartup();

      String s;
      if (self.Parser().fOEnc != null)
        s = self.Parser().fOEnc.Name;
      else
        s = self.Enc.Name;

      // Modes 6 and 7 reject any codec whose name is not UTF-8 or UTF-16, before the declaration
      // or any child is written.
      if ((aMethod == 6 || aMethod == 7) && 
        (s != "UTF-8" && s != "UTF-16"))
      {
        throw new EElXMLEncodingError("Canonical form must be encoded in UTF-8");
      }

      // Written only for modes 0 and 5 and only when a version is known. Version "1.0", codec
      // "UTF-8" and FStandAlone 1 give <?xml version="1.0" encoding="UTF-8" standalone="yes"?>.
      if (FXMLVersion != null && FXMLVersion.Length > 0 && (aMethod == 0 || aMethod == 5))
      {
        self.Parser().Write("<?xml version=\"" + FXMLVersion + "\"");
        if (s != null && s.Length > 0)
          self.Parser().Write(" encoding=\"" + s + "\"");

        if (FStandAlone > -1)
          self.Parser().Write(" standalone=\"" + self.clp() + "\"");

        self.Parser().Write("?>");

        if (aMethod != 0 && aMethod != 5)
          self.Parser().Write("\n");
      }

      self.SaveChildrenToStream(aMethod);
      if (self.Parser().fOEnc != null)
        self.Parser().fOEnc.WriteFinish();
      else
        self.Enc.WriteFinish();
    } // InternalSaveToStream

    /// <summary>
    /// Walks the sibling chain from n, recursing into each child chain and into each attribute's
    /// children. It blanks names, values and raw data and clears fLoaded, but leaves the nodes
    /// linked in the tree.
    /// </summary>
    protected internal void FreeMemAt(TElXMLDOMNode n)
    {
      TElXMLDOMDocument self = this;

      while (n != null)
      {
        n.fNodeName = "";
        n.fNodeValue = "";
        n.fLoaded = false;
        SBUtils.__Global.SetLength(ref n.fRawData, 0);

        self.FreeMemAt(n.FirstChild);
        if (n is TElXMLDOMElement)
        {
          // Attributes sit in fAttributes rather than in the child chain, so they need their own
          // pass; the loop runs 1..j and reads index i-1.
          int j = ((TElXMLDOMElement)n).fAttributes.Count;
          for (int i = 1; i <= j; i++)
          {
            TElXMLDOMNode a;
            a = ((TElXMLDOMElement)n).fAttributes[i - 1];
            a.fNodeName = "";
            a.fNodeValue = "";
            a.fLoaded = false;
            SBUtils.__Global.SetLength(ref a.fRawData, 0);

            self.FreeMemAt(a.FirstChild);
          }
        }
        // next one to free
        n = n.NextSibling;
      } //while
    }


    /// <summary>
    /// Returns the first element child in order, skipping DTD, comment, PI and text children.
    /// Returns null if the document has no element.
    /// </summary>
    protected internal TElXMLDOMElement GetDocumentElement()
    {
      TElXMLDOMDocument self = this;

      TElXMLDOMElement result = null;

      // go through all of the children to find an element that's not a PI or a comment
      for (TElXMLDOMNode e = self.FirstChild; e != null; e = e.NextSibling)
      {
        // if this node is an element, return it. Else, continue the search.
        if (e.NodeType == __Global.ELEMENT_NODE)
        {
          result = e as TElXMLDOMElement;
          return result;
        }
      }
      return result;
    }

    /// <summary>
    /// Same scan as GetDocumentElement, but for the first DOCTYPE child; null when none is present.
    /// </summary>
    protected internal TElXMLDOMDocumentType GetDocumentType()
    {
      TElXMLDOMDocument self = this;
      TElXMLDOMDocumentType result = null;
      // go through all of the children to find a DTD
      for (TElXMLDOMNode e = self.FirstChild; e != null; e = e.NextSibling)
      {
        // if this node is a DTD, return it. Else continue the search
        if (e.NodeType == __Global.DOCUMENT_TYPE_NODE)
        {
          result = e as TElXMLDOMDocumentType;
          return result;
        }
      }
      return result;
    }


    // DESTRUCTION/CONSTRUCTION
    protected internal void Dispose(bool Disposing)
    {
      if (!FDisposed)
      {
        try
        {
          if (Disposing)
          {
            object __tmp;
            __tmp = fEnc;
            SBUtils.__Global.FreeAndNil(ref __tmp);
            fEnc = __tmp as TElXMLCodec;
            __tmp = fParser;
            SBUtils.__Global.FreeAndNil(ref __tmp);
            fParser = __tmp as TElXMLParser;
            GC.SuppressFinalize(this);
          }
          FDisposed = true;
        }
        finally
        {
        }
      }
    } //Dispose

    // METHODS
    // loads data from stream aStream. Parses encoding markup from data.
    public void LoadFromStream(System.IO.Stream aStream)
    {
        TElXMLDOMDocument self = this;
        self.LoadFromStream(aStream, "", true);
    }

    // loads data from stream aStream using default encoding. Supercedes
    // encoding markup found in data.
    // After loading stream is not destroyed, you should Seek(0) before
    // the next Parse call.
    public void LoadFromStream(System.IO.Stream aStream, String DefaultEncoding, [DefaultParameterValue(true)] bool NormalizeNEL)
    {
      // Any codec and parser from an earlier load are released and all children removed, so
      // loading replaces the whole tree.
      TElXMLDOMDocument self = this;
      object __tmp;
      __tmp = fEnc;
      SBUtils.__Global.FreeAndNil(ref __tmp);
      fEnc = __tmp as TElXMLCodec;
      __tmp = fParser;
      SBUtils.__Global.FreeAndNil(ref __tmp);
      fParser = __tmp as TElXMLParser;
      while (fLastChild != null)
        RemoveChild(fLastChild);

      // Reading starts with a UTF-8 codec; clo swaps it for the declared encoding when the data
      // carries an encoding declaration.
      fEnc = new TElXMLUTF8Codec();

      fEnc.Stream = aStream;

      // A null or empty DefaultEncoding falls back to "utf-8" for the parser.
      if (DefaultEncoding != null && DefaultEncoding.Length > 0)
        fParser = new TElXMLParser(this, true, DefaultEncoding, NormalizeNEL);
      else
        fParser = new TElXMLParser(this, true, "utf-8", NormalizeNEL);

      // Codec and parser are released right after parsing. The overload taking DataToLoad leaves
      // both in place instead.
      self.SafeParseFromStream(7, false);

      __tmp = fEnc;
      SBUtils.__Global.FreeAndNil(ref __tmp);
      fEnc = __tmp as TElXMLCodec;
      __tmp = fParser;
      SBUtils.__Global.FreeAndNil(ref __tmp);
      fParser = __tmp as TElXMLParser;
    }

    // loads data from stream aStream using default encoding. Supercedes
    // encoding markup found in data.
    // After loading stream is not destroyed, you should Seek(0) before
    // the next Parse call.
    public void LoadFromStream(System.IO.Stream aStream, bool OwnStream, Int16 DataToLoad)
    {
        TElXMLDOMDocument self = this;
        self.LoadFromStream(aStream, OwnStream, DataToLoad, "", true);
    }

    // loads data from stream aStream using default encoding. Supercedes
    // encoding markup found in data.
    // After loading stream is not destroyed, you should Seek(0) before
    // the next Parse call.
    public void LoadFromStream(System.IO.Stream aStream, bool OwnStream, Int16 DataToLoad, String DefaultEncoding, [DefaultParameterValue(true)] bool NormalizeNEL)
    {
      // local decls
      TElXMLDOMDocument self = this;
      object __tmp;
      __tmp = fEnc;
      SBUtils.__Global.FreeAndNil(ref __tmp);
      fEnc = __tmp as TElXMLCodec;
      __tmp = fParser;
      SBUtils.__Global.FreeAndNil(ref __tmp);
      fParser = __tmp as TElXMLParser;
      // prepare empty tree
      while (fLastChild != null)
        RemoveChild(fLastChild);

      // OwnStream selects an 8-bit codec built around the stream. Otherwise a UTF-8 codec is
      // attached to it, as in the simpler overload.
      if (OwnStream)
        fEnc = new TElXML8BitCodec(aStream);
      else
      {
        fEnc = new TElXMLUTF8Codec();
        fEnc.Stream = aStream;
      }
      // DefaultEncoding is passed on as given, even when empty, with no "utf-8" fallback.
      fParser = new TElXMLParser(this, true, DefaultEncoding, NormalizeNEL);
      // Codec and parser stay assigned after this call, so a later save reuses this parser instead
      // of creating one.
      self.SafeParseFromStream(DataToLoad, false);
    }

    public void SaveToStream(System.IO.Stream aStream, short aMethod, TElXMLCodec aEncoding)
    {
          TElXMLDOMDocument self = this;
          // A parser is created on demand only to host the output codec.
          if (self.fParser == null) self.fParser = new TElXMLParser(this, false, "", false);
          if (aEncoding != null)
            self.fParser.fOEnc = aEncoding;
          else
            self.fParser.fOEnc = new TElXMLUTF8Codec();

          self.fParser.fOEnc.Stream = aStream;
          try
          {
            self.SafeSaveToStream(aMethod);
          }
          finally
          {
            // A caller-supplied codec is only detached, never released. One created here is
            // released in the finally block, even when saving throws.
            if (aEncoding != null)
              self.fParser.fOEnc = null;
            else
            {
              object __tmp;
              __tmp = self.fParser.fOEnc;
              SBUtils.__Global.FreeAndNil(ref __tmp);
              self.fParser.fOEnc = __tmp as TElXMLCodec;
            }
          }
    }

    public void SaveToStream(System.IO.Stream aStream, [DefaultParameterValue((short)0)] Int16 aMethod, [DefaultParameterValue("")] String aCharset)
    {
      TElXMLDOMDocument self = this;
      if (self.fParser == null) self.fParser = new TElXMLParser(this, false, "", false);
      // A charset name is resolved through the codec registry. The codec obtained, or the UTF-8
      // default, is released in finally either way.
      if (aCharset != null && aCharset.Length > 0)
          self.fParser.fOEnc = TElXMLCodec.MetaClass.Instance.GetCodec(aCharset);
      else
          self.fParser.fOEnc = new TElXMLUTF8Codec();

      self.fParser.fOEnc.Stream = aStream;
      try
      {
          self.SafeSaveToStream(aMethod);
      }
      finally
      {
        object __tmp;
        __tmp = self.fParser.fOEnc;
        SBUtils.__Global.FreeAndNil(ref __tmp);
        self.fParser.fOEnc = __tmp as TElXMLCodec;
      }
    }

    // saves document into specified file
    public void SaveToFile(String aFileName)
    {

      TElXMLDOMDocument self = this;
      self.SaveToFile(aFileName, (short)0);
    }

    // saves document into specified file
    public void SaveToFile(String aFileName, Int16 aMethod) 
    {
      TElXMLDOMDocument self = this;
      if (self.fParser == null) self.fParser = new TElXMLParser(this, false, "", false);
      System.IO.Stream s;
      // FileMode.Create truncates an existing file, and the stream is released in finally even if
      // saving fails.
      s = new System.IO.FileStream(aFileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
      try
      {
          self.SaveToStream(s, aMethod, "");
      }
      finally
      {
        object __tmp;
        __tmp = s;
        SBUtils.__Global.FreeAndNil(ref __tmp);
        s = __tmp as System.IO.Stream;
      }

    }

    // this method forcely releases all memory allocated for nodes
    // in the DOM tree.
    // use ONLY when you are sure that you will not need more any of the DOM tree
    // node values.
    public void FreeMem()
    {
      TElXMLDOMDocument self = this;
      self.FreeMemAt(self.FirstChild);
    }

    public void ReloadAll()
    {
      TElXMLDOMDocument self = this;
      // Asks each top-level child to parse again with aReload set and mode 7.
      for (TElXMLDOMNode node = self.FirstChild; node != null; node = node.NextSibling)
          node.ParseFromStream(7, true);

    }

    // this function returns entity by its reference in current document.
    // If no document type is present, empty string is returned.
    public String LookupEntityByRef(String aRef)
    {
      // locals
      String Result = "";

      // body
      TElXMLDOMDocumentType dt = DocumentType;
      // Without a DTD the result stays the empty string.
      if (dt != null)
        Result = dt.LookupEntityByRef(aRef);
	  return Result;
    }

    public virtual TElXMLDOMElement CreateElement(String TagName)
    {
      // The name is stored as given, with no prefix split and no namespace. A null or empty name
      // throws EXMLDOMSyntax after the node object is built.
      TElXMLDOMElement res = new TElXMLDOMElement(this);
      res.fNodeName = TagName;
      if (res.fNodeName == null || res.fNodeName.Length == 0)
        throw new EXMLDOMSyntax("CreateElement w/ empty tag name");

      return res;
    }

    public TElXMLDOMDocumentFragment CreateDocumentFragment()
    {
      return new TElXMLDOMDocumentFragment(this);
    }

    public TElXMLDOMText CreateTextNode(String Data)
    {
      TElXMLDOMText res = new TElXMLDOMText(this);
      res.fNodeValue = Data;
      return res;
    }

    public TElXMLDOMComment CreateComment(String Data)
    {
      TElXMLDOMComment res = new TElXMLDOMComment(this);
      res.fNodeValue = Data;
      return res;
    }

    public virtual TElXMLDOMAttr CreateAttribute(String Name)
    {
      // method smart node factory - creates nodes of appropriate type -
      TElXMLDOMAttr res = new TElXMLDOMAttr(this);
      res.fNodeName = Name;
      if (res.fNodeName == null || res.fNodeName.Length == 0)
        throw new EXMLDOMSyntax("CreateAttributeNS w/ empty name");
      
      return res;
    }

    public TElXMLDOMNodeList GetElementsByTagName(String TagName)
    {
      // Namespace "*" leaves only the local name as filter, and a tag name of "*" makes the list
      // unfiltered. Only direct children of the document are listed.
      return new TElXMLDOMNodeList(this, "*", TagName, false);
    }

    public TElXMLDOMNode ImportNode(TElXMLDOMNode aNode, bool Deep)
    {
      // Delegates to the two-argument CloneNode with this document, so the copy belongs here.
      return aNode.CloneNode(Deep, this);
    }

    public virtual TElXMLDOMElement CreateElementNS(String aNSURI, String aName)
    {
      // method smart node factory - creates nodes of appropriate type -
      TElXMLDOMElement res = new TElXMLDOMElement(this);
      // The qualified name is split by nsGetPrefix and nsGetLocalName, and fNodeName keeps only
      // the local part. An empty local part throws.
      res.fNamespaceURI = aNSURI;
      res.fPrefix = __Global.nsGetPrefix(aName);
      res.fNodeName = __Global.nsGetLocalName(aName);
      if (res.fNodeName == null || res.fNodeName.Length == 0)
        throw new EXMLDOMSyntax("CreateElementNS w/ empty tag name");
      
      return res;
    }

    public virtual TElXMLDOMAttr CreateAttributeNS(String aNSURi, String aName)
    {
      // method smart node factory - creates nodes of appropriate type -
      TElXMLDOMAttr res = new TElXMLDOMAttr(this);
      res.fNamespaceURI = aNSURi;
      res.fPrefix = __Global.nsGetPrefix(aName);
      res.fNodeName = __Global.nsGetLocalName(aName);
      if (res.fNodeName == null || res.fNodeName.Length == 0)
        throw new EXMLDOMSyntax("CreateAttributeNS w/ empty name");
      
      return res;
    }

    public TElXMLDOMNodeList GetElementsByTagNameNS(String aNSURi, String aName)
    {
       return new TElXMLDOMNodeList(this, aNSURi, aName, false);
    }

    public TElXMLDOMElement GetElementByID(String aElementID)
    {
      TElXMLDOMDocument self = this;
      // Searches below the root element through cln; the root's own Id is never compared.
      return (self.DocumentElement != null) ?
         self.cln(self.DocumentElement, aElementID) as TElXMLDOMElement :
         null;
    }

    /// <summary>
    /// The base gets no owner. The document then names itself as owner, so nodes from its factories
    /// share it.
    /// </summary>
    public TElXMLDOMDocument() : base(null)
    {
      fNodeType = __Global.DOCUMENT_NODE;
      fNodeName = "#document";
      // our document
      fOwnerDocument = this;
      // ns
      FOriginalEncoding = "";
      FXMLVersion = "1.0";
      FStandAlone = -1;
      // Prebuilt attribute with prefix xmlns and name xml, bound to the reserved XML namespace.
      FXmlNS = new TElXMLDOMAttr(this);
      FXmlNS.fPrefix = "xmlns";
      FXmlNS.fNodeName = "xml";
      FXmlNS.NodeValue = "http://www.w3.org/XML/1998/namespace";

    } // TElXMLDOMDocument.Create


    public void Dispose()
    {
      TElXMLDOMDocument self = this;
      self.Dispose(true);
    }

    public TElXMLDOMEntity CreateEntity(String Data)
    {
      TElXMLDOMEntity res = new TElXMLDOMEntity(this);
      res.fNodeName = Data;
      if (res.fNodeName == null || res.fNodeName.Length == 0)
        throw new EXMLDOMSyntax("CreateEntity w/ empty name");
      
      return res;
    }

    public virtual TElXMLDOMCDATASection CreateCDATASection(String Data)
    {
      TElXMLDOMCDATASection res = new TElXMLDOMCDATASection(this);
      res.fNodeValue = Data;
      return res;
    }

    public virtual TElXMLDOMProcessingInstruction CreateProcessingInstruction(String Target, String Data)
    {
      // smart node factory - creates nodes of appropriate type -

      TElXMLDOMProcessingInstruction res = new TElXMLDOMProcessingInstruction(this);
      res.fNodeName = Target;
      res.fNodeValue = Data;
      if (res.fNodeName == null || res.fNodeName.Length == 0)
        throw new EXMLDOMSyntax("CreateProcessingInstruction w/ empty target");
      
      return res;
    }

    public virtual TElXMLDOMEntityReference CreateEntityReference(String Name)
    {
      TElXMLDOMEntityReference res = new TElXMLDOMEntityReference(this);
      res.fNodeName = Name;
      if (res.fNodeName == null || res.fNodeName.Length == 0)
        throw new EXMLDOMSyntax("CreateEntityReference w/ empty name");
      
      return res;
    }

    public virtual MetaClass GetMetaClass()
    {
      return MetaClass.instance;
    }

    public TElXMLCodec Enc
    {
      get
      {
        return fEnc;
      }
      set
      {
        fEnc = value;
      }
    }

    public TElXMLDOMDocumentType DocumentType
    {
      get
      {
        TElXMLDOMDocument self = this;
        return self.GetDocumentType();
      }
    }

    public TElXMLDOMImplementation Impl
    {
      get
      {
        return fImplementation;
      }
    }

    public TElXMLDOMElement DocumentElement
    {
      get
      {
        TElXMLDOMDocument self = this;
        return self.GetDocumentElement();
      }
    }

    public TElXMLDOMAttr XmlNS
    {
      get
      {
        return FXmlNS;
      }
    }

    public String OriginalEncoding
    {
      get
      {
        return FOriginalEncoding;
      }
    }

    public String Version
    {
      get
      {
        return FXMLVersion;
      }
      set
      {
        FXMLVersion = value;
      }
    }

    /// <summary>
    /// Depth-first in document order. Each element child's "Id" attribute is compared before
    /// descending into that child, and the first match wins. Non-element children are skipped
    /// without descent. For root &lt;a&gt;&lt;b Id="x"/&gt;&lt;/a&gt; and aElementID "x", b is
    /// returned.
    /// </summary>
    private TElXMLDOMNode cln(TElXMLDOMNode Element, String aElementID)
    {
      TElXMLDOMDocument self = this;
      TElXMLDOMNode result = null;
      for (TElXMLDOMNode node = Element.FirstChild; node != null; node = node.NextSibling)
      {
        if (node.NodeType == __Global.ELEMENT_NODE)
        {
          if ((node as TElXMLDOMElement)["Id"] == aElementID)
          {
            result = node;
            return result;
          }
          else
          {
            result = self.cln(node, aElementID);
            if (result != null) return result;
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Reads the optional declaration in fixed order: version, then encoding, then standalone.
    /// Without a declaration, version and encoding stay empty and standalone stays -1.
    /// </summary>
    private void clo()
    {
      TElXMLDOMDocument self = this;

      FXMLVersion = "";
      FOriginalEncoding = "";
      FStandAlone = -1;
      if (self.Parser().CheckFor("<?xml", false))
      {
        self.Parser().SkipBlank();
        self.Parser().ExpectString("version");
        self.Parser().SkipBlank();
        if (!self.Parser().CheckFor("=", false)) self.Parser().RaiseExc("ParseStartUp: \"=\" expected");
        self.Parser().SkipBlank();
        // The opening quote read here must also close the value, so a value like 'a" is rejected.
        char c = self.Parser().Last;

        if (c == '\'' || c == '"')
        {
          self.Parser().NextChar();
          FXMLVersion = self.Parser().GetWhile(__Global.isXMLverchars);
          self.Parser().ExpectString(new string(c, 1));
        }
        else
          self.Parser().RaiseExc("ParseStartUp: quote expected");

        self.Parser().SkipBlank();
        if (self.Parser().CheckFor("encoding", false))
        {
          self.Parser().SkipBlank();
          if (!self.Parser().CheckFor("=", false)) self.Parser().RaiseExc("ParseStartUp: \"=\" expected");
          self.Parser().SkipBlank();
          c = self.Parser().Last;
          if (c == '\'' || c == '"')
          {
            self.Parser().NextChar();
            // An encoding name must begin with a letter, or an error is raised.
            if (!__Global.isletter(self.Parser().Last))
              self.Parser().RaiseExc("ParseStartUp: expected letter (A-Z,a-z)");
            
            FOriginalEncoding = self.Parser().GetWhile(__Global.isXMLencchars);
            self.Parser().ExpectString(new string(c, 1));
            // The declared name must map to a known codec. The current codec hands its state over
            // through MigrateTo and is then released and replaced, so reading continues in the new
            // encoding.
            TElXMLCodec tempCodec = TElXMLCodec.MetaClass.Instance.GetCodec(FOriginalEncoding);
            if (tempCodec == null) self.Parser().RaiseExc("ParseStartUp: einvalid encoding name");
            // The byte order found from the BOM stands when UTF-16 is declared.
            if ((tempCodec is TElXMLUnicodeCodec) && (fEnc is TElXMLUnicodeCodec)) ((TElXMLUnicodeCodec)tempCodec).BigEndian = ((TElXMLUnicodeCodec)fEnc).BigEndian;
            
            fEnc.MigrateTo(tempCodec);

            object __tmp;
            __tmp = fEnc;
            SBUtils.__Global.FreeAndNil(ref __tmp);
            fEnc = __tmp as TElXMLCodec;
            fEnc = tempCodec;
          }
          else
            self.Parser().RaiseExc("ParseStartUp: quote expected");
        }

        self.Parser().SkipBlank();
        if (self.Parser().CheckFor("standalone", false))
        {
          self.Parser().SkipBlank();
          if (!self.Parser().CheckFor("=", false)) self.Parser().RaiseExc("ParseStartUp: \"=\" expected");
          self.Parser().SkipBlank();
          c = self.Parser().Last;
          if (c == '\'' || c == '"')
          {
            self.Parser().NextChar();
            // The closing quote is part of the match, so 'yes' sets 1 and 'no' sets 0; anything
            // else raises an error.
            if (self.Parser().CheckFor("yes" + new String(c, 1), false)) FStandAlone = 1;
            else if (self.Parser().CheckFor("no" + new String(c, 1), false)) FStandAlone = 0;
            else self.Parser().RaiseExc(new String(c, 1) + "yes" + new String(c, 1) + " or " + new String(c, 1) + "no" + new String(c, 1) + " expected");
          }

          self.Parser().SkipBlank();
        };
        self.Parser().ExpectString("?>");
      }
    }

    /// <summary>
    /// Text for the standalone attribute: values above 0 give "yes" and anything else "no". The
    /// caller uses it only when FStandAlone is above -1.
    /// </summary>
    private String clp()
    {
      return (FStandAlone > 0) ? "yes" : "no";
    }

    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class MetaClass
    {
      internal readonly static MetaClass instance = new MetaClass();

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

      public virtual object @new()
      {
        return new TElXMLDOMDocument();
      } // New

      public virtual Type ActualType
      {
        get
        {
          return typeof(TElXMLDOMDocument);
        }
      }

    } //MetaClass
  } //class
} //unit
