namespace SBXMLCore
{
    using System.Runtime.InteropServices;
    
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    [ComVisible(true)]
    public class TElXMLDOMDocumentType : TElXMLDOMNode
    {
        /// <summary>
        /// Map of external entities declared in the DTD; null until GetEntities first asks for it,
        /// and freed by SetInternalSubset so a new subset starts from an empty map.
        /// </summary>
        protected internal TElXMLDOMNamedNodeMap fEntities;
        /// <summary>
        /// Map of declared notations, created on demand by GetNotations and freed again by
        /// SetInternalSubset.
        /// </summary>
        protected internal TElXMLDOMNamedNodeMap fNotations;
        /// <summary>
        /// Identifiers from the DOCTYPE header. InternalSaveToStream writes PUBLIC when fPublicID
        /// is non-empty, otherwise SYSTEM when fSystemID is non-empty, otherwise neither.
        /// </summary>
        protected internal string fPublicID;
        protected internal string fSystemID;
        /// <summary>
        /// Raw text between '[' and ']&gt;' as it was read, written back as is by
        /// InternalSaveToStream; the parsed declarations live separately in the lists and maps.
        /// </summary>
        protected internal string fInternalSubset;
        /// <summary>
        /// Holds TInternalEntity pairs of entity name and replacement text. A name may
        /// repeat; lookups scan from the end, so the latest declaration wins.
        /// </summary>
        protected internal System.Collections.ArrayList fIntEnts;
        /// <summary>
        /// Holds TDefaultAttribute triples of element name, attribute name and default value, one
        /// per ATTLIST attribute that has a quoted default.
        /// </summary>
        protected internal System.Collections.ArrayList fDefAttrs;
        /// <summary>
        /// Longest value, in characters, that a quoted value may reach once its references are
        /// expanded.
        /// </summary>
        protected internal const int MaxExpandedLength = 10000000;
        
        /// <summary>
        /// Creates an empty document type: no name, empty identifiers and subset, and empty entity
        /// and default lists. CloneNode uses this form and fills the fields itself, so no subset
        /// text is parsed again.
        /// </summary>
        protected internal TElXMLDOMDocumentType(TElXMLDOMDocument aOwner) : base(aOwner)
        {
            this.fNodeType = 10;
            this.fIntEnts = new System.Collections.ArrayList();
            this.fDefAttrs = new System.Collections.ArrayList();
            this.fPublicID = "";
            this.fSystemID = "";
            this.fInternalSubset = "";
        }
        
        /// <summary>
        /// Creates a document type from given values; the identifiers are stored as passed, null
        /// included. The two lists must exist before SetInternalSubset runs, because parsing the
        /// subset appends entries to them.
        /// </summary>
        protected internal TElXMLDOMDocumentType(TElXMLDOMDocument aOwner, string aName, string aPublicId, string aSystemId, string aInternalSubset) : 
                base(aOwner)
        {
            this.fNodeType = 10;
            this.fIntEnts = new System.Collections.ArrayList();
            this.fDefAttrs = new System.Collections.ArrayList();
            this.fNodeName = aName;
            this.fPublicID = aPublicId;
            this.fSystemID = aSystemId;
            // The subset is parsed here only when it is non-empty and an owner document is set;
            // otherwise the text is just stored or cleared.
            this.SetInternalSubset(aInternalSubset);
        }
        
        /// <summary>
        /// Reads a DOCTYPE declaration at the reader's position and returns true once the header,
        /// identifiers and any internal subset were read. With aReload it rewinds to fPosInStream
        /// and reads the same text again; otherwise it first records the current position there.
        /// fLenInStream then gets the number of positions consumed, and an early false return
        /// leaves fLoaded unchanged.
        /// </summary>
        protected internal override bool ParseFromStream(short Mode, bool aReload)
        {
            bool Result = false;
            if (aReload)
            {
                // Setting sPos and then calling NextChar is how this class moves the reader to a
                // stored position; the same pair appears in SetInternalSubset and
                // ResolveExternalDTD.
                this.Parser().sPos = this.fPosInStream;
                this.Parser().NextChar();
            }
            else
            {
                // The start position is recorded only on a first load, so a later reload returns
                // to the same place.
                this.fPosInStream = ((int) (this.Parser().LastPos));
            }
            string S = default(string);
            // Any other start raises; the name after it must be a name token or false is returned.
            if (this.Parser().CheckFor("<!DOCTYPE", false))
            {
                this.Parser().SkipBlank();
                if (!this.Parser().GetNMtok(ref S))
                {
                    return Result;
                }
                this.fNodeName = S;
                this.Parser().SkipBlank();
                // SYSTEM takes one quoted literal and PUBLIC takes two; with neither keyword the
                // header has no external identifier and fPublicID and fSystemID keep their earlier
                // values.
                if (this.Parser().CheckFor("SYSTEM", false))
                {
                    this.Parser().SkipBlank();
                    // GetQuoted with true raises when no quote follows, rather than quietly
                    // returning false.
                    if (!this.GetQuoted(ref S, true))
                    {
                        return Result;
                    }
                    this.fSystemID = S;
                }
                else
                {
                    if (this.Parser().CheckFor("PUBLIC", false))
                    {
                        this.Parser().SkipBlank();
                        if (!this.GetQuoted(ref S, true))
                        {
                            return Result;
                        }
                        this.fPublicID = S;
                        this.Parser().SkipBlank();
                        if (!this.GetQuoted(ref S, true))
                        {
                            return Result;
                        }
                        this.fSystemID = S;
                    }
                }
                this.Parser().SkipBlank();
                if (this.Parser().CheckFor("[", false))
                {
                    // The subset is read twice: ParseInternalSubset first records the declarations
                    // and consumes through ']>', then the reader goes back to the position saved
                    // right after '[' and UntilString collects the same text into fInternalSubset.
                    // Without the rewind only the parsed declarations would remain, and
                    // InternalSaveToStream writes nothing but the raw text.
                    long Marker = this.Parser().LastPos;
                    this.ParseInternalSubset(Mode);
                    this.Parser().sPos = Marker;
                    this.Parser().NextChar();
                    this.fInternalSubset = this.Parser().UntilString("]>", false);
                }
                else
                {
                    // Without a subset, '>' must follow the identifiers, after optional blanks.
                    if (!this.Parser().CheckFor(">", false))
                    {
                        this.Parser().RaiseExc("TElXMLDOMDocumentType: invalid DTD signature [1]");
                    }
                }
                Result = true;
            }
            else
            {
                this.Parser().RaiseExc("TElXMLDOMDocumentType: invalid DTD signature [0]");
            }
            // Length in reader positions from fPosInStream to where reading stopped, so the pair
            // spans the whole declaration.
            this.fLenInStream = ((int) ((this.Parser().LastPos - this.fPosInStream)));
            SBUtils.__Global.SetLength(ref this.fRawData, 0);
            this.fLoaded = true;
            return Result;
        }
        
        /// <summary>
        /// Writes the declaration back only for aMethod 0; any other value writes nothing.
        /// Identifiers are put in double quotes. Example: name "r", fPublicID "p", fSystemID "s"
        /// and subset "&lt;!ENTITY e 'v'&gt;" give &lt;!DOCTYPE r PUBLIC "p" "s" [&lt;!ENTITY e
        /// 'v'&gt;]&gt;.
        /// </summary>
        protected internal override void InternalSaveToStream(short aMethod)
        {
            if (aMethod != 0)
            {
                return;
            }
            this.Parser().Write(("<!DOCTYPE " 
                            + (this.fNodeName + "")));
            // A public ID takes precedence: with it, the system literal follows only if that is
            // non-empty too; SYSTEM is used only when there is no public ID.
            if (!string.IsNullOrEmpty(this.fPublicID))
            {
                this.Parser().Write(" ");
                this.Parser().Write("PUBLIC");
                this.Parser().Write((" "
                                + ("\"" 
                                + (this.fPublicID 
                                + ("\"" + "")))));
                if (!string.IsNullOrEmpty(this.fSystemID))
                {
                    this.Parser().Write((" "
                                    + ("\"" 
                                    + (this.fSystemID 
                                    + ("\"" + "")))));
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(this.fSystemID))
                {
                    this.Parser().Write(" ");
                    this.Parser().Write("SYSTEM");
                    this.Parser().Write((" "
                                    + ("\"" 
                                    + (this.fSystemID 
                                    + ("\"" + "")))));
                }
            }
            // The subset is written from the stored raw text, not rebuilt from fIntEnts, fDefAttrs
            // or the maps, so declarations added only through ResolveExternalDTD are not written.
            if (!string.IsNullOrEmpty(this.InternalSubset))
            {
                this.Parser().Write(" ");
                this.Parser().Write(("["
                                + (this.fInternalSubset 
                                + ("]" + ""))));
            }
            this.Parser().Write((">" + ""));
        }
        
        /// <summary>
        /// Returns the value of the last TInternalEntity whose Name equals aRef exactly (ordinal,
        /// case-sensitive), or "" when none matches or the list is empty. Scanning from the end
        /// lets a later declaration of a name override an earlier one, and since general and
        /// parameter entities share fIntEnts, the two kinds override each other as well. A found
        /// entity with an empty value looks the same to callers as a missing one.
        /// </summary>
        protected internal string LookupEntityByRef(string aRef)
        {
            string Result = "";
            int i = (this.fIntEnts.Count - 1);
            if ((i >= 0))
            {
                do
                {
                    if ((((TInternalEntity) (this.fIntEnts[i])).Name == aRef))
                    {
                        Result = ((TInternalEntity) (this.fIntEnts[i])).Value;
                        break;
                    }
                    i--;
                }
                while (!(i == -1));
            }
            return Result;
        }
        
        /// <summary>
        /// Reads a value quoted with ' or " into hs, then expands &amp;name; references against
        /// internal entities. If the quote is missing, it raises when RaiseIfNotQuoted is true and
        /// otherwise returns false with hs unchanged. A missing closing quote always raises, and
        /// so does an expansion longer than MaxExpandedLength.
        /// </summary>
        protected internal bool GetQuoted(ref string hs, [System.Runtime.InteropServices.DefaultParameterValue(true)] bool RaiseIfNotQuoted)
        {
            bool Result = true;
            if (this.Parser().CheckFor("\'", false))
            {
                // The text the isXMLpubid_q1 test accepts becomes hs, and the same kind of quote
                // must come right after it.
                hs = this.Parser().GetWhile(new TElXMLValidationFunc(__Global.isXMLpubid_q1));
                if (!this.Parser().CheckFor("\'", false))
                {
                    this.Parser().RaiseExc("\' missed");
                }
            }
            else
            {
                if (this.Parser().CheckFor("\"", false))
                {
                    hs = this.Parser().GetWhile(new TElXMLValidationFunc(__Global.isXMLpubid_q2));
                    if (!this.Parser().CheckFor("\"", false))
                    {
                        this.Parser().RaiseExc("\" missed");
                    }
                }
                else
                {
                    if (RaiseIfNotQuoted)
                    {
                        this.Parser().RaiseExc("quotes missed");
                    }
                    else
                    {
                        Result = false;
                    }
                }
            }
            // Expansion pass: i walks from the last character to the first, and Start holds the
            // index of the nearest ';' seen to the right of i. At an '&' with such a ';', the name
            // between them is looked up and hs is rebuilt as prefix + replacement + suffix.
            // Example with entity x = "Y": for hs = "a&x;b", i = 3 sets Start = 3, then i = 1
            // looks up "x" and yields "aYb".
            int Start = -1;
            // A null hs counts as length 0, so the pass is skipped.
            int i = ((hs == null) ? 0 : hs.Length) - 1;
            if ((i >= 0))
            {
                do
                {
                    if (((hs)[i] == ';'))
                    {
                        Start = i;
                    }
                    else
                    {
                        if (((((hs)[i] == '&') 
                                    && (Start > 0)) 
                                    == true))
                        {
                            // The rebuild leaves every position left of i unchanged and the loop
                            // never returns to i or beyond, so text brought in by a replacement is
                            // not itself searched for references.
                            string s = this.LookupEntityByRef(hs.Substring((i + 1), (Start - i - 1)));
                            // When the lookup gives "", the reference is kept as written. The
                            // text before the '&' is always kept.
                            if (string.IsNullOrEmpty(s))
                            {
                                s = hs.Substring(i, (Start - i + 1));
                            }
                            if (i > 0)
                            {
                                s = (hs.Substring(0, i) + s);
                            }
                            if (((Start + 1) < hs.Length))
                            {
                                s = (s + hs.Substring((Start + 1)));
                            }
                            // The limit is checked after each single replacement, so it bounds
                            // every intermediate string, not only the final value.
                            if (s.Length > MaxExpandedLength)
                            {
                                this.Parser().RaiseExc("entity expansion too large");
                            }
                            hs = s;
                        }
                    }
                    i--;
                }
                while (!(i == -1));
            }
            return Result;
        }
        
        /// <summary>
        /// Reads the rest of an &lt;!ENTITY declaration up to its '&gt;'. A quoted value makes an
        /// internal entity, appended to fIntEnts so that later values and parameter references can
        /// use it; otherwise an external ID is required and a TElXMLDOMEntity is added to Entities.
        /// The '%' form is stored in the same places as the general form, and only the general
        /// external form accepts NDATA.
        /// </summary>
        protected internal void ParseEntity()
        {
            this.Parser().SkipBlank();
            string name = default(string);
            string value = default(string);
            if (this.Parser().CheckFor("%", false))
            {
                this.Parser().SkipBlank();
                if (!this.Parser().GetNMtok(ref name))
                {
                    this.Parser().RaiseExc("TElXMLDOMDocumentType: entity name expected");
                }
                this.Parser().SkipBlank();
                // Passing false makes a missing quote select the external-ID branch instead of
                // raising.
                if (this.GetQuoted(ref value, false))
                {
                    TInternalEntity _u = new TInternalEntity();
                    _u.Name = name;
                    _u.Value = value;
                    this.fIntEnts.Add(_u);
                }
                else
                {
                    // The entity joins the map before its external ID is read, so it remains there
                    // if reading the ID raises.
                    TElXMLDOMEntity ent = new TElXMLDOMEntity(this.fOwnerDocument);
                    ent.fNodeName = name;
                    this.Entities.Add(ent);
                    if (!this.ParseExternalID(ent))
                    {
                        this.Parser().RaiseExc("TElXMLDOMDocumentType: entity value or external ID expected");
                    }
                }
            }
            else
            {
                if (!this.Parser().GetNMtok(ref name))
                {
                    this.Parser().RaiseExc("TElXMLDOMDocumentType: entity name expected");
                }
                this.Parser().SkipBlank();
                if (this.GetQuoted(ref value, false))
                {
                    TInternalEntity _u = new TInternalEntity();
                    _u.Name = name;
                    _u.Value = value;
                    this.fIntEnts.Add(_u);
                }
                else
                {
                    TElXMLDOMEntity ent = new TElXMLDOMEntity(this.fOwnerDocument);
                    ent.fNodeName = name;
                    this.Entities.Add(ent);
                    if (!this.ParseExternalID(ent))
                    {
                        this.Parser().RaiseExc("TElXMLDOMDocumentType: entity value or external ID expected");
                    }
                    // NDATA after a general external ID is optional; when present it names the
                    // notation of an unparsed entity.
                    this.Parser().SkipBlank();
                    if (this.Parser().CheckFor("NDATA", false))
                    {
                        this.Parser().SkipBlank();
                        if (!this.Parser().GetNMtok(ref name))
                        {
                            this.Parser().RaiseExc("TElXMLDOMDocumentType: NDATA value expected");
                        }
                        ent.fNotationName = name;
                    }
                }
            }
            // Both branches end here: optional blanks, then the closing '>' must follow.
            this.Parser().SkipBlank();
            this.Parser().ExpectString(">");
        }
        
        /// <summary>
        /// Checks the syntax of an &lt;!ELEMENT declaration and records nothing: the element name
        /// and content model are read and dropped. Accepted specs are EMPTY, ANY, mixed content
        /// starting with #PCDATA, or a children model read by ParseChoiceOrSeq; anything else
        /// raises.
        /// </summary>
        protected internal void ParseElement()
        {
            string s = default(string);
            this.Parser().SkipBlank();
            if (!this.Parser().GetNMtok(ref s))
            {
                this.Parser().RaiseExc("TElXMLDOMDocumentType: element name omitted");
            }
            this.Parser().SkipBlank();
            // Parameter-entity references before the spec are expanded first, so the spec itself
            // may come from an entity.
            while (this.Parser().CheckFor("%", false))
            {
                this.ParseParameterEntityReference();
            }
            if (this.Parser().CheckFor("EMPTY", false))
            {
            }
            else
            {
                if (this.Parser().CheckFor("ANY", false))
                {
                }
                else
                {
                    if (this.Parser().CheckFor("(", false))
                    {
                        this.Parser().SkipBlank();
                        // Mixed content: "(#PCDATA)" may take one optional ?, * or +, while a list
                        // such as "(#PCDATA | a | b)" must end with ")*"; the loop leaves only
                        // when ")*" is found.
                        if (this.Parser().CheckFor("#PCDATA", false))
                        {
                            this.Parser().SkipBlank();
                            if (this.Parser().CheckFor(")", false))
                            {
                                if (this.Parser().CheckFor("?", false))
                                {
                                }
                                else
                                {
                                    if (this.Parser().CheckFor("*", false))
                                    {
                                    }
                                    else
                                    {
                                        if (this.Parser().CheckFor("+", false))
                                        {
                                        }
                                    }
                                }
                            }
                            else
                            {
                                while (true)
                                {
                                    if (this.Parser().CheckFor("%", false))
                                    {
                                        this.ParseParameterEntityReference();
                                    }
                                    else
                                    {
                                        this.Parser().SkipBlank();
                                        if (this.Parser().CheckFor(")*", false))
                                        {
                                            break;
                                        }
                                        // Between names only '|' is allowed; a ',' or any other
                                        // character raises here.
                                        if (!this.Parser().CheckFor("|", false))
                                        {
                                            this.Parser().RaiseExc("TElXMLDOMDocumentType: \'|\' expected");
                                        }
                                        this.Parser().SkipBlank();
                                        while (this.Parser().CheckFor("%", false))
                                        {
                                            this.ParseParameterEntityReference();
                                        }
                                        if (!this.Parser().GetNMtok(ref s))
                                        {
                                            this.Parser().RaiseExc("TElXMLDOMDocumentType: name omitted");
                                        }
                                        this.Parser().SkipBlank();
                                        if (this.Parser().CheckFor(")*", false))
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Children model: the '(' is already consumed and ParseChoiceOrSeq
                            // reads through the matching ')'. The occurrence mark after it is
                            // consumed if present but not kept.
                            this.ParseChoiceOrSeq();
                            if (this.Parser().CheckFor("?", false))
                            {
                            }
                            else
                            {
                                if (this.Parser().CheckFor("*", false))
                                {
                                }
                                else
                                {
                                    if (this.Parser().CheckFor("+", false))
                                    {
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        this.Parser().RaiseExc("TElXMLDOMDocumentType: Invalid content specification");
                    }
                }
            }
            this.Parser().SkipBlank();
            this.Parser().ExpectString(">");
        }
        
        /// <summary>
        /// Reads an &lt;!NOTATION declaration and adds a TElXMLDOMNotation with its name and IDs to
        /// Notations. SYSTEM needs one literal; PUBLIC needs a public literal and takes an optional
        /// system literal. An ID that is absent stays "".
        /// </summary>
        protected internal void ParseNotation()
        {
            this.Parser().SkipBlank();
            string name = default(string);
            if (!this.Parser().GetNMtok(ref name))
            {
                this.Parser().RaiseExc("TElXMLDOMDocumentType: notation name expected");
            }
            string PubId = "";
            string SysId = "";
            this.Parser().SkipBlank();
            if (this.Parser().CheckFor("SYSTEM", false))
            {
                this.Parser().SkipBlank();
                if (!this.GetQuoted(ref SysId, true))
                {
                    return;
                }
            }
            else
            {
                if (this.Parser().CheckFor("PUBLIC", false))
                {
                    this.Parser().SkipBlank();
                    if (!this.GetQuoted(ref PubId, true))
                    {
                        return;
                    }
                    this.Parser().SkipBlank();
                    // When '>' comes next the system literal is left out; otherwise it must be
                    // quoted.
                    if ((((!this.Parser().CheckFor(">", true)) 
                                && (!this.GetQuoted(ref SysId, true))) 
                                == true))
                    {
                        return;
                    }
                }
                else
                {
                    this.Parser().RaiseExc("TElXMLDOMDocumentType: external or public ID expected");
                }
            }
            this.Parser().SkipBlank();
            this.Parser().ExpectString(">");
            // The notation is built only after '>' was matched, so the early returns above leave
            // Notations unchanged.
            TElXMLDOMNotation ent = new TElXMLDOMNotation(this.OwnerDocument);
            ent.fNodeName = name;
            ent.fPublicID = PubId;
            ent.fSystemID = SysId;
            this.Notations.Add(ent);
        }
        
        /// <summary>
        /// Reads an &lt;!ATTLIST declaration: an element name followed by any number of attribute
        /// definitions up to '&gt;'. Attribute types and enumerated values are checked and dropped;
        /// only a quoted default, with or without #FIXED, is kept as a TDefaultAttribute for that
        /// element and attribute. Example: &lt;!ATTLIST img align CDATA "left"&gt; adds (img,
        /// align, left), while #REQUIRED or #IMPLIED add nothing.
        /// </summary>
        protected internal void ParseAttlist()
        {
            this.Parser().SkipBlank();
            string s = default(string);
            string att = default(string);
            string def = default(string);
            if (!this.Parser().GetNMtok(ref s))
            {
                this.Parser().RaiseExc("TElXMLDOMDocumentType: element name missed");
            }
            this.Parser().SkipBlank();
            // Each pass reads one attribute definition; '>' ends the declaration, even straight
            // after the element name.
            while (true)
            {
                if (this.Parser().CheckFor(">", false))
                {
                    break;
                }
                while (this.Parser().CheckFor("%", false))
                {
                    this.ParseParameterEntityReference();
                }
                if (!this.Parser().GetNMtok(ref att))
                {
                    this.Parser().RaiseExc("TElXMLDOMDocumentType: attribute name missed");
                }
                this.Parser().SkipBlank();
                while (this.Parser().CheckFor("%", false))
                {
                    this.ParseParameterEntityReference();
                }
                if (this.Parser().CheckFor("CDATA", false))
                {
                }
                else
                {
                    // Longer keywords are tried before their prefixes (IDREFS, then IDREF, then
                    // ID; NMTOKENS, then NMTOKEN), so a match cannot stop at the shorter word and
                    // leave the rest as a stray token.
                    if (this.Parser().CheckFor("IDREFS", false))
                    {
                    }
                    else
                    {
                        if (this.Parser().CheckFor("IDREF", false))
                        {
                        }
                        else
                        {
                            if (this.Parser().CheckFor("ID", false))
                            {
                            }
                            else
                            {
                                if (this.Parser().CheckFor("ENTITY", false))
                                {
                                }
                                else
                                {
                                    if (this.Parser().CheckFor("ENTITIES", false))
                                    {
                                    }
                                    else
                                    {
                                        if (this.Parser().CheckFor("NMTOKENS", false))
                                        {
                                        }
                                        else
                                        {
                                            if (this.Parser().CheckFor("NMTOKEN", false))
                                            {
                                            }
                                            else
                                            {
                                                // A NOTATION type lists notation names in
                                                // parentheses; the names pass through def and are
                                                // not kept.
                                                if (this.Parser().CheckFor("NOTATION", false))
                                                {
                                                    this.Parser().SkipBlank();
                                                    this.Parser().ExpectString("(");
                                                    this.Parser().SkipBlank();
                                                    if (!this.Parser().GetNMtok(ref def))
                                                    {
                                                        this.Parser().RaiseExc("TElXMLDOMDocumentType: name missed");
                                                    }
                                                    this.Parser().SkipBlank();
                                                    while (true)
                                                    {
                                                        if (this.Parser().CheckFor(")", false))
                                                        {
                                                            break;
                                                        }
                                                        // ExpectString requires a '|' before each further
                                                        // name.
                                                        this.Parser().ExpectString("|");
                                                        this.Parser().SkipBlank();
                                                        if (!this.Parser().GetNMtok(ref def))
                                                        {
                                                            this.Parser().RaiseExc("TElXMLDOMDocumentType: name missed");
                                                        }
                                                        this.Parser().SkipBlank();
                                                    }
                                                }
                                                else
                                                {
                                                    // An enumeration lists name tokens in parentheses
                                                    // separated by '|'; the tokens are read and
                                                    // discarded.
                                                    if (this.Parser().CheckFor("(", false))
                                                    {
                                                        this.Parser().SkipBlank();
                                                        this.Parser().GetWhile(new TElXMLValidationFunc(__Global.isXMLnmtok));
                                                        this.Parser().SkipBlank();
                                                        while (true)
                                                        {
                                                            if (this.Parser().CheckFor(")", false))
                                                            {
                                                                break;
                                                            }
                                                            this.Parser().ExpectString("|");
                                                            this.Parser().SkipBlank();
                                                            this.Parser().GetWhile(new TElXMLValidationFunc(__Global.isXMLnmtok));
                                                            this.Parser().SkipBlank();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        this.Parser().RaiseExc("TElXMLDOMDocumentType: invalid tokenized type");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                this.Parser().SkipBlank();
                while (this.Parser().CheckFor("%", false))
                {
                    this.ParseParameterEntityReference();
                }
                if (this.Parser().CheckFor("#REQUIRED", false))
                {
                }
                else
                {
                    if (this.Parser().CheckFor("#IMPLIED", false))
                    {
                    }
                    else
                    {
                        // After #FIXED the value itself must follow, so "#FIXED 'v'" and a bare
                        // quoted value both reach the quote check below.
                        if (this.Parser().CheckFor("#FIXED", false))
                        {
                            this.Parser().SkipBlank();
                        }
                        // The default is read only when the current character is a quote. With
                        // neither a keyword nor a quote nothing is stored and nothing raises, and
                        // the next token is taken as the next attribute's name.
                        if ((((this.Parser().Last == '\'') 
                                    || (this.Parser().Last == '\"')) 
                                    == true))
                        {
                            if (!this.GetQuoted(ref def, true))
                            {
                                this.Parser().RaiseExc("TElXMLDOMDocumentType: default value missed");
                            }
                            // def already holds the expanded value from GetQuoted, so references
                            // to internal entities declared earlier are replaced.
                            TDefaultAttribute _u = new TDefaultAttribute();
                            _u.ElementName = s;
                            _u.AttributeName = att;
                            _u.Value = def;
                            this.fDefAttrs.Add(_u);
                        }
                    }
                }
                this.Parser().SkipBlank();
            }
        }
        
        /// <summary>
        /// Handles a %name; reference whose '%' the caller already consumed: reads the name and the
        /// ';', looks the name up in fIntEnts and pushes a non-empty value to the parser under that
        /// name. An unknown name or an empty value is dropped without error, and a false result
        /// from PushData is raised as recursive use.
        /// </summary>
        protected internal void ParseParameterEntityReference()
        {
            string name = default(string);
            if (!this.Parser().GetNMtok(ref name))
            {
                this.Parser().RaiseExc("TElXMLDOMDocumentType: parameter-entity name expected");
            }
            this.Parser().ExpectString(";");
            string value = this.LookupEntityByRef(name);
            if (!string.IsNullOrEmpty(value))
            {
                if (!this.Parser().PushData(value, name))
                {
                    this.Parser().RaiseExc("TElXMLDOMDocumentType: parameter-entity name recursive use detected");
                }
                this.Parser().SkipBlank();
            }
        }
        
        /// <summary>
        /// Reads declarations until ']&gt;' and returns there; reaching the end of input first
        /// raises. Processing instructions and comments are parsed by temporary nodes that are
        /// freed in finally, so they are consumed but not kept, even when parsing them raises.
        /// Callers that parse a plain string append ']&gt;' so this loop finds its end.
        /// </summary>
        protected internal void ParseInternalSubset(short Mode)
        {
            string name = default(string);
            while (true)
            {
                this.Parser().SkipBlank();
                if (this.Parser().sEOF())
                {
                    this.Parser().RaiseExc("TElXMLDOMDocumentType: premature end of stream");
                }
                // The closing ']' must be followed directly by '>', with no blanks between.
                if (this.Parser().CheckFor("]>", false))
                {
                    return;
                }
                if (this.Parser().CheckFor("<!ENTITY", false))
                {
                    this.ParseEntity();
                }
                else
                {
                    if (this.Parser().CheckFor("<!ELEMENT", false))
                    {
                        this.ParseElement();
                    }
                    else
                    {
                        if (this.Parser().CheckFor("<!NOTATION", false))
                        {
                            this.ParseNotation();
                        }
                        else
                        {
                            if (this.Parser().CheckFor("<!ATTLIST", false))
                            {
                                this.ParseAttlist();
                            }
                            else
                            {
                                // A %name; standing between declarations is read and passed over;
                                // unlike references inside declarations it is not expanded.
                                if (this.Parser().CheckFor("%", false))
                                {
                                    if (!this.Parser().GetNMtok(ref name))
                                    {
                                        this.Parser().RaiseExc("TElXMLDOMDocumentType: parameter-entity name expected");
                                    }
                                    this.Parser().ExpectString(";");
                                }
                                else
                                {
                                    TElXMLDOMNode Node;
                                    if (this.Parser().CheckFor("<?", true))
                                    {
                                        Node = this.fOwnerDocument.CreateProcessingInstruction(" ", "");
                                        try
                                        {
                                            // The node's own ParseFromStream does the reading; a
                                            // false result raises.
                                            if (!Node.ParseFromStream(Mode, false))
                                            {
                                                this.Parser().RaiseExc("TElXMLDOMDocumentType: parsing error [0]");
                                            }
                                        }
                                        finally
                                        {
                                            object tempObj1 = Node;
                                            SBUtils.__Global.FreeAndNil(ref tempObj1);
                                            Node = (tempObj1 as TElXMLDOMNode);
                                        }
                                    }
                                    else
                                    {
                                        if (this.Parser().CheckFor("<!--", true))
                                        {
                                            Node = this.fOwnerDocument.CreateComment("");
                                            try
                                            {
                                                if (!Node.ParseFromStream(Mode, false))
                                                {
                                                    this.Parser().RaiseExc("TElXMLDOMDocumentType: parsing error [1]");
                                                }
                                            }
                                            finally
                                            {
                                                object tempObj2 = Node;
                                                SBUtils.__Global.FreeAndNil(ref tempObj2);
                                                Node = (tempObj2 as TElXMLDOMNode);
                                            }
                                        }
                                        else
                                        {
                                            // A conditional section is skipped through the first
                                            // ']>' without reading the declarations inside it.
                                            if (this.Parser().CheckFor("<![", true))
                                            {
                                                this.Parser().UntilStringSkip("]>");
                                            }
                                            else
                                            {
                                                this.Parser().RaiseExc("TElXMLDOMDocumentType: invalid DTD node");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Replaces the internal subset with Value. The entity and notation maps are freed first so
        /// they come back empty, but fIntEnts and fDefAttrs keep their entries and new ones are
        /// appended, the later entity entries winning lookups. An empty or null Value clears the
        /// text; otherwise the string is parsed through the owner's parser and its raw text is read
        /// back into fInternalSubset.
        /// </summary>
        protected internal void SetInternalSubset(string Value)
        {
            object tempObj1 = this.fEntities;
            SBUtils.__Global.FreeAndNil(ref tempObj1);
            this.fEntities = (tempObj1 as TElXMLDOMNamedNodeMap);
            object tempObj2 = this.fNotations;
            SBUtils.__Global.FreeAndNil(ref tempObj2);
            this.fNotations = (tempObj2 as TElXMLDOMNamedNodeMap);
            if (string.IsNullOrEmpty(Value))
            {
                this.fInternalSubset = "";
            }
            else
            {
                // With no owner document the text is kept unparsed, leaving the maps empty and the
                // lists unchanged.
                if (this.fOwnerDocument == null)
                {
                    this.fInternalSubset = Value;
                }
                else
                {
                    // A parser is created for this call when the document has none, and wasparser
                    // makes finally free it again.
                    bool wasparser = false;
                    if (this.fOwnerDocument.fParser == null)
                    {
                        this.fOwnerDocument.fParser = new TElXMLParser(this.OwnerDocument, false, "", false);
                        wasparser = true;
                    }
                    // A string codec over Value plus "]>" serves as the document's input, so the
                    // parser reads the string and ParseInternalSubset finds its terminator.
                    SBXMLCharsets.TElXMLStringCodec c = new SBXMLCharsets.TElXMLStringCodec();
                    c.Data = (Value + "]>");
                    // The document's codec and the reader position are saved before the swap;
                    // finally restores both even when parsing raises.
                    SBXMLCharsets.TElXMLCodec Backup = this.fOwnerDocument.fEnc;
                    int Backup1 = ((int) (this.Parser().LastPos));
                    this.fOwnerDocument.fEnc = c;
                    try
                    {
                        this.Parser().sPos = 0;
                        this.Parser().NextChar();
                        this.ParseInternalSubset(7);
                        // Second pass from the start of the string collects the raw text up to
                        // ']>' into fInternalSubset.
                        this.Parser().sPos = 0;
                        this.Parser().NextChar();
                        this.fInternalSubset = this.Parser().UntilString("]>", false);
                    }
                    finally
                    {
                        this.fOwnerDocument.fEnc = Backup;
                        object tempObj3 = c;
                        SBUtils.__Global.FreeAndNil(ref tempObj3);
                        c = (tempObj3 as SBXMLCharsets.TElXMLStringCodec);
                        // The saved reader position is restored only when the document had a codec
                        // before the swap.
                        if (Backup != null)
                        {
                            this.Parser().sPos = Backup1;
                            this.Parser().NextChar();
                        }
                        if (wasparser)
                        {
                            object tempObj4 = this.fOwnerDocument.fParser;
                            SBUtils.__Global.FreeAndNil(ref tempObj4);
                            this.fOwnerDocument.fParser = (tempObj4 as TElXMLParser);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads a choice or sequence group after its '(' was consumed, up to and including the
        /// matching ')'. The first separator found, '|' or ',', fixes the group's kind in OR, and
        /// each later separator must be the same: "(a | b | c)" and "(a, b)" pass, while "(a, b |
        /// c)" raises at the '|'. Nested groups recurse through ParseContentParticle.
        /// </summary>
        private void ParseChoiceOrSeq()
        {
            this.ParseContentParticle();
            {
                char OR = '\0';
                while (true)
                {
                    // ')' ends the group; it is checked both before and after any blanks and
                    // parameter-entity references that may come ahead of it.
                    if (this.Parser().CheckFor(")", false))
                    {
                        break;
                    }
                    while (this.Parser().CheckFor("%", false))
                    {
                        this.ParseParameterEntityReference();
                    }
                    this.Parser().SkipBlank();
                    if (this.Parser().CheckFor(")", false))
                    {
                        break;
                    }
                    if (OR == '\0')
                    {
                        if (((this.Parser().Last == '|') 
                                    || (this.Parser().Last == ',')))
                        {
                            OR = this.Parser().Last;
                        }
                        else
                        {
                            this.Parser().RaiseExc("TElXMLDOMDocumentType: \"|\" or \",\" expected");
                        }
                        // NextChar consumes the first separator, which so far was only inspected
                        // through Last.
                        this.Parser().NextChar();
                    }
                    else
                    {
                        // Later separators must match the first; ExpectString enforces it.
                        this.Parser().ExpectString(new string(OR, 1));
                    }
                    this.ParseContentParticle();
                }
            }
        }
        
        /// <summary>
        /// Reads one content particle: after optional parameter-entity references, either a nested
        /// group or a name, then an optional ?, * or +, which is consumed and not kept. Trailing
        /// blanks are skipped so the caller sees the next separator or ')'.
        /// </summary>
        private void ParseContentParticle()
        {
            string s = default(string);
            this.Parser().SkipBlank();
            while (this.Parser().CheckFor("%", false))
            {
                this.ParseParameterEntityReference();
            }
            if (this.Parser().CheckFor("(", false))
            {
                this.ParseChoiceOrSeq();
            }
            else
            {
                if (!this.Parser().GetNMtok(ref s))
                {
                    this.Parser().RaiseExc("TElXMLDOMDocumentType: name omitted");
                }
            }
            if (this.Parser().CheckFor("?", false))
            {
            }
            else
            {
                if (this.Parser().CheckFor("*", false))
                {
                }
                else
                {
                    if (this.Parser().CheckFor("+", false))
                    {
                    }
                }
            }
            this.Parser().SkipBlank();
        }
        
        /// <summary>
        /// Reads SYSTEM "sys" or PUBLIC "pub" "sys" into Ent's identifiers, and raises when neither
        /// keyword is there. Unlike the DOCTYPE header and NOTATION, the PUBLIC form here has no
        /// optional system literal: the second quoted value is required.
        /// </summary>
        private bool ParseExternalID(TElXMLDOMEntity Ent)
        {
            bool Result = true;
            this.Parser().SkipBlank();
            string hs = default(string);
            if (this.Parser().CheckFor("SYSTEM", false))
            {
                this.Parser().SkipBlank();
                if (!this.GetQuoted(ref hs, true))
                {
                    return Result;
                }
                Ent.fSystemID = hs;
            }
            else
            {
                if (this.Parser().CheckFor("PUBLIC", false))
                {
                    this.Parser().SkipBlank();
                    if (!this.GetQuoted(ref hs, true))
                    {
                        return Result;
                    }
                    Ent.fPublicID = hs;
                    this.Parser().SkipBlank();
                    if (!this.GetQuoted(ref hs, true))
                    {
                        return Result;
                    }
                    Ent.fSystemID = hs;
                }
                else
                {
                    this.Parser().RaiseExc("TElXMLDOMDocumentType: external or public ID expected");
                }
            }
            return Result;
        }
        
        /// <summary>
        /// Copies the document type into aCloneOwner. Entity and default-attribute records are
        /// copied into new objects, so the clone's lists can change without touching this node, and
        /// entities and notations are cloned as nodes whatever Deep says. The clone's maps are
        /// created only when this node has entries to copy.
        /// </summary>
        public override TElXMLDOMNode CloneNode(bool Deep, TElXMLDOMDocument aCloneOwner)
        {
            TElXMLDOMDocumentType Result = new TElXMLDOMDocumentType(aCloneOwner);
            Result.fNodeName = this.fNodeName;
            int i = 0;
            int _stop = (this.fIntEnts.Count - 1);
            if ((_stop >= i))
            {
                do
                {
                    TInternalEntity d = new TInternalEntity();
                    d.Name = ((TInternalEntity) (this.fIntEnts[i])).Name;
                    d.Value = ((TInternalEntity) (this.fIntEnts[i])).Value;
                    Result.fIntEnts.Add(d);
                    i++;
                }
                while (i <= _stop);
            }
            int i1 = 0;
            int _stop1 = (this.fDefAttrs.Count - 1);
            if ((_stop1 >= i1))
            {
                do
                {
                    TDefaultAttribute d = new TDefaultAttribute();
                    d.ElementName = ((TDefaultAttribute) (this.fDefAttrs[i1])).ElementName;
                    d.AttributeName = ((TDefaultAttribute) (this.fDefAttrs[i1])).AttributeName;
                    d.Value = ((TDefaultAttribute) (this.fDefAttrs[i1])).Value;
                    Result.fDefAttrs.Add(d);
                    i1++;
                }
                while (i1 <= _stop1);
            }
            if (this.fEntities != null)
            {
                int i2 = 0;
                int _stop2 = (this.fEntities.Count - 1);
                if ((_stop2 >= i2))
                {
                    do
                    {
                        Result.Entities.Add(this.fEntities.get_ItemDefault(i2).CloneNode(true, aCloneOwner));
                        i2++;
                    }
                    while (i2 <= _stop2);
                }
            }
            if (this.fNotations != null)
            {
                int i3 = 0;
                int _stop3 = (this.fNotations.Count - 1);
                if ((_stop3 >= i3))
                {
                    do
                    {
                        Result.Notations.Add(this.fNotations.get_ItemDefault(i3).CloneNode(true, aCloneOwner));
                        i3++;
                    }
                    while (i3 <= _stop3);
                }
            }
            // Identifiers and the raw subset are copied as strings; the clone's subset is not
            // parsed again, and its declarations come only from the copied lists and maps.
            Result.fPublicID = this.fPublicID;
            Result.fSystemID = this.fSystemID;
            Result.fInternalSubset = this.fInternalSubset;
            return Result;
        }
        
        public string Name
        {
            get
            {
                return this.fNodeName;
            }
        }
        
        /// <summary>
        /// Reading Entities creates an empty map when none exists, so it never returns null;
        /// Notations below works the same way.
        /// </summary>
        public TElXMLDOMNamedNodeMap Entities
        {
            get
            {
                return this.GetEntities();
            }
        }
        
        public TElXMLDOMNamedNodeMap Notations
        {
            get
            {
                return this.GetNotations();
            }
        }
        
        public string PublicID
        {
            get
            {
                return this.fPublicID;
            }
        }
        
        public string SystemID
        {
            get
            {
                return this.fSystemID;
            }
        }
        
        public string InternalSubset
        {
            get
            {
                return this.fInternalSubset;
            }
        }
        
        /// <summary>
        /// Parses external DTD text given as a string and adds its declarations to this node's
        /// lists and maps just as the internal subset does, after skipping a leading &lt;?xml ...
        /// ?&gt; declaration. fInternalSubset is not changed, so these declarations are not written
        /// out. The owner document must be set, since its parser and codec are used directly; the
        /// codec swap and restore follow the same steps as in SetInternalSubset.
        /// </summary>
        public void ResolveExternalDTD(string Value)
        {
            bool wasparser = false;
            if (this.fOwnerDocument.fParser == null)
            {
                this.fOwnerDocument.fParser = new TElXMLParser(this.OwnerDocument, false, "", false);
                wasparser = true;
            }
            SBXMLCharsets.TElXMLStringCodec c = new SBXMLCharsets.TElXMLStringCodec();
            c.Data = (Value + "]>");
            SBXMLCharsets.TElXMLCodec Backup = this.fOwnerDocument.fEnc;
            int Backup1 = ((int) (this.Parser().LastPos));
            this.fOwnerDocument.fEnc = c;
            try
            {
                this.Parser().sPos = 0;
                this.Parser().NextChar();
                if (this.Parser().CheckFor("<?xml", false))
                {
                    this.Parser().UntilStringSkip("?>");
                }
                // Declarations are added to the existing lists and maps; nothing is cleared first.
                this.ParseInternalSubset(7);
            }
            finally
            {
                this.fOwnerDocument.fEnc = Backup;
                object tempObj1 = c;
                SBUtils.__Global.FreeAndNil(ref tempObj1);
                c = (tempObj1 as SBXMLCharsets.TElXMLStringCodec);
                if (Backup != null)
                {
                    this.Parser().sPos = Backup1;
                    this.Parser().NextChar();
                }
                if (wasparser)
                {
                    object tempObj2 = this.fOwnerDocument.fParser;
                    SBUtils.__Global.FreeAndNil(ref tempObj2);
                    this.fOwnerDocument.fParser = (tempObj2 as TElXMLParser);
                }
            }
        }
        
        /// <summary>
        /// Creates the map on first use from the owner document and this node, and returns the same
        /// instance afterwards until SetInternalSubset frees it.
        /// </summary>
        protected internal TElXMLDOMNamedNodeMap GetEntities()
        {
            if (this.fEntities == null)
            {
                this.fEntities = new TElXMLDOMNamedNodeMap(this.OwnerDocument, this);
            }
            return this.fEntities;
        }
        
        /// <summary>
        /// Same lazy creation as GetEntities, for the notation map.
        /// </summary>
        protected internal TElXMLDOMNamedNodeMap GetNotations()
        {
            if (this.fNotations == null)
            {
                this.fNotations = new TElXMLDOMNamedNodeMap(this.OwnerDocument, this);
            }
            return this.fNotations;
        }
    }
}
