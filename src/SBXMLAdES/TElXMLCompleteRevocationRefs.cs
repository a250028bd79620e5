/*
 * Maps the XAdES element that lists references to revocation data (CRLs, OCSP responses and other
 * items) to and from an XML DOM. Each element class follows the same cycle: LoadFromXML first
 * clears the object, checks the element's local name (case-insensitively) and namespace, and then
 * reads the known children into fields. SaveToXML builds a new element from those fields and
 * remembers it in FXMLElement. An OCSP reference pairs a digest of the encoded response with an
 * identifier of its responder and production time, and TElXMLOCSPRefs.AddOCSP builds such a
 * reference directly from a live OCSP response. Each class has a nested MetaClass singleton that
 * reports the concrete type and creates new instances.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SBUtils;

namespace SBXMLAdES
{
    [ComVisible(true)]
    public partial class TElXMLOCSPIdentifier: TElXMLAdESElement
    {
        /// <summary>
        /// Responder identity as text: a formatted name or a Base64 key hash, depending on
        /// FResponderIDType.
        /// </summary>
        protected string FResponderID;
        /// <summary>
        /// Production time kept as the raw XML date string; ProducedAtUTC converts it on each
        /// access.
        /// </summary>
        protected string FProducedAt;
        protected string FURI;
        /// <summary>
        /// 1 means the responder is identified by name (ByName) and 2 means by key (ByKey); Clear
        /// resets it to 1. It only affects XAdES versions other than 1 and 2.
        /// </summary>
        protected short FResponderIDType;
        
        /// <summary>
        /// Parses FProducedAt on every call, so a value set through the ProducedAt string property
        /// is seen here too.
        /// </summary>
        protected DateTime GetProducedAtUTC()
        {
            return SBXMLUtils.__Global.XMLStringToDateTime(FProducedAt);
        }
        
        protected void SetProducedAtUTC(DateTime Value)
        {
            FProducedAt = SBXMLUtils.__Global.DateTimeToXMLString(Value);
        }
        
        /// <summary>
        /// In versions 1 and 2, ResponderID is written as plain text with no ByName/ByKey choice,
        /// so setting a type there throws and leaves the field unchanged.
        /// </summary>
        protected void SetResponderIDType(short Value)
        {
            if ((FVersion == 1)||(FVersion == 2))
                throw new SBXMLDefs.EElXMLAdESError("Property not supported in specified XAdES version.");
            FResponderIDType = Value;
        }
        
        public TElXMLOCSPIdentifier(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
        }
        
        /// <summary>
        /// Restores the defaults that LoadFromXML relies on before it reads: empty strings and the
        /// ByName type.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            FResponderID = "";
            FProducedAt = "";
            FURI = "";
            FResponderIDType = 1;
        }
        
        /// <summary>
        /// The responder type is not considered, so an identifier that holds only the default type
        /// counts as empty.
        /// </summary>
        public override bool IsEmpty()
        {
            return String.IsNullOrEmpty(FResponderID) && String.IsNullOrEmpty(FProducedAt) && String.IsNullOrEmpty(FURI);
        }
        
        /// <summary>
        /// A missing URI attribute, ResponderID or ProducedAt child is not an error; the matching
        /// field keeps its cleared value.
        /// </summary>
        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            Clear();
            if (Element == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML element available.");

            // Only the local name is compared case-insensitively; the namespace must match
            // FNamespaceURI exactly.
            if (! ((Element is SBXMLCore.TElXMLDOMElement) && (SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(FName)) && 
                (Element.NamespaceURI == FNamespaceURI)))
                throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");

            FXMLElement = Element;
            FURI = Element["URI"];
            SBXMLCore.TElXMLDOMElement AppendixA = SBXMLSec.__Global.FindChildElementXAdES(Element, "ResponderID", FNamespaceURI);
            if (AppendixA != null)
            {
                // Versions 1 and 2 store the responder as the direct text of ResponderID.
                if ((FVersion == 1)||(FVersion == 2))
                {
                    FResponderID = SBXMLUtils.__Global.GetStrictTextFromXMLElement(AppendixA);
                }
                else
                {
                    // Newer versions look for ByName first and then ByKey. If neither child
                    // exists, the whole ResponderID text is taken and the type stays 1.
                    SBXMLCore.TElXMLDOMElement ResponderID = SBXMLSec.__Global.FindChildElementXAdES(AppendixA, "ByName", FNamespaceURI);
                    FResponderIDType = 1;
                    if (ResponderID != null)
                    {
                        FResponderID = SBXMLUtils.__Global.GetStrictTextFromXMLElement(ResponderID);
                    }
                    else
                    {
                        ResponderID = SBXMLSec.__Global.FindChildElementXAdES(AppendixA, "ByKey", FNamespaceURI);
                        if (ResponderID != null)
                        {
                            FResponderIDType = 2;
                            FResponderID = SBXMLUtils.__Global.GetStrictTextFromXMLElement(ResponderID);
                        }
                        else
                        {
                            // This fallback uses GetTextFromXMLElement instead of the strict
                            // variant that is used for ByName and ByKey.
                            FResponderID = SBXMLUtils.__Global.GetTextFromXMLElement(AppendixA);
                        }
                    }
                }
            }
            
            AppendixA = SBXMLSec.__Global.FindChildElementXAdES(Element, "ProducedAt", FNamespaceURI);
            if (AppendixA != null)
            {
                // Surrounding whitespace is trimmed so that the later XMLStringToDateTime parse
                // sees a bare date string.
                FProducedAt = SBUtils.__Global.Trim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(AppendixA));
            }
        }
        
        /// <summary>
        /// ResponderID and ProducedAt are always written, even when empty; URI is written only when
        /// it is non-empty.
        /// </summary>
        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML document available.");

            SBXMLCore.TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = Element;
            if (!String.IsNullOrEmpty(FURI))
                Element["URI"] = FURI;

            SBXMLCore.TElXMLDOMElement ResponderID;
            SBXMLCore.TElXMLDOMElement AppendixA;
            // Versions 1 and 2 put the text straight into ResponderID. Other versions wrap it in a
            // ByKey element when FResponderIDType is 2, and in ByName for any other value.
            if ((FVersion == 1)||(FVersion == 2))
            {
                ResponderID = Document.CreateElementNS(FNamespaceURI, "ResponderID");
                if (Formatter != null)
                    Formatter.AppendElementWithText(Element, ResponderID, FResponderID, 0);
                else
                {
                    SBXMLUtils.__Global.AddTextToXMLElement(FResponderID, ResponderID);
                    Element.AppendChild(ResponderID);
                }
            }
            else
            {
                // With a formatter, Push(Element) and Pop() bracket the building of the nested
                // ByName/ByKey child. ResponderID is attached to Element only after Pop().
                ResponderID = Document.CreateElementNS(FNamespaceURI, "ResponderID");
                if (Formatter != null)
                    Formatter.Push(Element);
                if (FResponderIDType == 2)
                    AppendixA = Document.CreateElementNS(FNamespaceURI, "ByKey");
                else
                    AppendixA = Document.CreateElementNS(FNamespaceURI, "ByName");
                if (Formatter != null)
                    Formatter.AppendElementWithText(ResponderID, AppendixA, FResponderID, 0);
                else
                {
                    SBXMLUtils.__Global.AddTextToXMLElement(FResponderID, AppendixA);
                    ResponderID.AppendChild(AppendixA);
                }

                if (Formatter != null)
                {
                    Formatter.Pop();
                    Formatter.AppendElement(Element, ResponderID);
                }
                else
                    Element.AppendChild(ResponderID);
            }

            // ProducedAt is written from the stored string without reparsing it, so it keeps
            // whatever text was loaded or assigned.
            AppendixA = Document.CreateElementNS(FNamespaceURI, "ProducedAt");
            if (Formatter != null)
                Formatter.AppendElementWithText(Element, AppendixA, FProducedAt, 0);
            else
            {
                SBXMLUtils.__Global.AddTextToXMLElement(FProducedAt, AppendixA);
                Element.AppendChild(AppendixA);
            }
            
            return Element;
        }
        
        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLOCSPIdentifier.MetaClass.instance;
        }
        
        public string ResponderID
        {
            get
            {
                return FResponderID;
            }
            set
            {
                FResponderID = value;
            }
        }
        
        public string ProducedAt
        {
            get
            {
                return FProducedAt;
            }
            set
            {
                FProducedAt = value;
            }
        }
        
        /// <summary>
        /// Round-trips through the XML date string. For example, assigning a DateTime stores its
        /// DateTimeToXMLString form, and reading parses that string back.
        /// </summary>
        public DateTime ProducedAtUTC
        {
            get
            {
                return GetProducedAtUTC();
            }
            set
            {
                SetProducedAtUTC(value);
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
        
        /// <summary>
        /// Goes through SetResponderIDType, so assigning it on a version 1 or 2 object throws.
        /// </summary>
        public short ResponderIDType
        {
            get
            {
                return FResponderIDType;
            }
            set
            {
                SetResponderIDType(value);
            }
        }
        
        new public class MetaClass: TElXMLAdESElement.MetaClass
        {
            protected internal MetaClass()
                : base()
            {
            }
            
            static public MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly MetaClass instance = new MetaClass();
            
            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLOCSPIdentifier);
                }
            }
            
            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLOCSPIdentifier(AVersion, AName, SupportedV141);
            }
            
            public object @new(short AVersion, string AName)
            {
                return new TElXMLOCSPIdentifier(AVersion, AName);
            }
            
            public object @new(short AVersion)
            {
                return new TElXMLOCSPIdentifier(AVersion);
            }
        }
    }
    
    [ComVisible(true)]
    public partial class TElXMLOCSPRef: TElXMLAdESElement
    {
        /// <summary>
        /// Created lazily by GetDigestAlgAndValue and released by Clear. Null is treated as empty
        /// by IsEmpty and skipped by SaveToXML.
        /// </summary>
        protected TElXMLDigestAlgAndValue FDigestAlgAndValue;
        protected TElXMLOCSPIdentifier FOCSPIdentifier;
        
        /// <summary>
        /// Any read of the DigestAlgAndValue property allocates an empty instance for FVersion when
        /// none is held.
        /// </summary>
        protected TElXMLDigestAlgAndValue GetDigestAlgAndValue()
        {
            if (FDigestAlgAndValue == null)
                FDigestAlgAndValue = new TElXMLDigestAlgAndValue(FVersion);
            return FDigestAlgAndValue;
        }
        
        public TElXMLOCSPRef(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
            // The identifier exists for the object's whole lifetime and is only cleared, never
            // replaced, which is why the OCSPIdentifier property has no setter.
            FOCSPIdentifier = new TElXMLOCSPIdentifier(AVersion);
        }
        
        /// <summary>
        /// The digest object is freed and set to null instead of cleared, so after Clear the digest
        /// takes up no state until it is next read.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            object fda = FDigestAlgAndValue;
            SBUtils.__Global.FreeAndNil(ref fda);
            FDigestAlgAndValue = (fda as TElXMLDigestAlgAndValue);
            FOCSPIdentifier.Clear();
        }
        
        /// <summary>
        /// Empty only when the identifier is empty and the digest is either absent or empty.
        /// </summary>
        public override bool IsEmpty()
        {
            return FOCSPIdentifier.IsEmpty() && ((FDigestAlgAndValue != null)? FDigestAlgAndValue.IsEmpty()
                : true);
        }
        
        /// <summary>
        /// Children are looked up by name, so their order in the XML does not matter. A missing
        /// DigestAlgAndValue leaves the digest null.
        /// </summary>
        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            Clear();
            if (Element == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML element available.");

            if (!((Element is SBXMLCore.TElXMLDOMElement) && (SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(FName)) && 
                (Element.NamespaceURI == FNamespaceURI)))
                throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");

            FXMLElement = Element;
            // Loading goes through the property, so the digest object is created only when the
            // element actually has a DigestAlgAndValue child.
            SBXMLCore.TElXMLDOMElement DigestAlgAndValue = SBXMLSec.__Global.FindChildElementXAdES(Element, "DigestAlgAndValue", FNamespaceURI);
            if (DigestAlgAndValue != null)
                this.DigestAlgAndValue.LoadFromXML(DigestAlgAndValue);

            DigestAlgAndValue = SBXMLSec.__Global.FindChildElementXAdES(Element, "OCSPIdentifier", FNamespaceURI);
            if (DigestAlgAndValue != null)
                FOCSPIdentifier.LoadFromXML(DigestAlgAndValue);
        }
        
        /// <summary>
        /// OCSPIdentifier is always written first. DigestAlgAndValue follows only when it exists
        /// and is not empty.
        /// </summary>
        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML document available.");

            SBXMLCore.TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = Element;

            SBXMLCore.TElXMLDOMElement Child;
            if (Formatter != null)
                Formatter.AppendElement(Element, FOCSPIdentifier, Document);
            else
            {
                Child = FOCSPIdentifier.SaveToXML(Document);
                Element.AppendChild(Child);
            }

            if ((FDigestAlgAndValue != null)&&(!FDigestAlgAndValue.IsEmpty()))
            {
                if (Formatter != null)
                    Formatter.AppendElement(Element, FDigestAlgAndValue, Document);
                else
                {
                    Child = FDigestAlgAndValue.SaveToXML(Document);
                    Element.AppendChild(Child);
                }
            }
            
            return Element;
        }
        
        /// <summary>
        /// Returns true only when the digest of the response's encoding, computed with the stored
        /// digest method, equals the stored digest value byte for byte. Returns false for a null
        /// response.
        /// </summary>
        public bool IsMatch(SBOCSPClient.TElOCSPResponse OCSPResponse)
        {
            bool Result = false;
            if (OCSPResponse == null)
                return Result;

            // Save is called twice. The first call, with no buffer and a size of 0, leaves in o
            // the length that SetLength then gives the buffer. The second call writes into that
            // buffer, and the last SetLength trims it to the length o then reports.
            int o = 0;
            byte[] ResponseData = null;
            OCSPResponse.Save(ref ResponseData, 0, ref o);
            SBUtils.__Global.SetLength(ref ResponseData, o);

            OCSPResponse.Save(ref ResponseData, 0, ref o);
            SBUtils.__Global.SetLength(ref ResponseData, o);

            // Reading DigestAlgAndValue here creates an empty digest object when none was loaded,
            // and the computed digest is then compared against its value.
            ResponseData = SBXMLSec.__Global.CalculateDigest(ResponseData, SBXMLSec.__Global.URIToDigestMethod(DigestAlgAndValue.DigestMethod));
            if (!SBUtils.__Global.CompareMem(DigestAlgAndValue.DigestValue, ResponseData))
                return Result;
            
            return true;
        }
        
        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLOCSPRef.MetaClass.instance;
        }
        
        /// <summary>
        /// The setter stores the given object as is, replacing any lazily created one.
        /// </summary>
        public TElXMLDigestAlgAndValue DigestAlgAndValue
        {
            get
            {
                return GetDigestAlgAndValue();
            }
            set
            {
                FDigestAlgAndValue = value;
            }
        }
        
        public TElXMLOCSPIdentifier OCSPIdentifier
        {
            get
            {
                return FOCSPIdentifier;
            }
        }
        
        new public class MetaClass: TElXMLAdESElement.MetaClass
        {
            protected internal MetaClass()
                : base()
            {
            }
            
            static public MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly MetaClass instance = new MetaClass();
            
            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLOCSPRef);
                }
            }
            
            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLOCSPRef(AVersion, AName, SupportedV141);
            }
            
            public object @new(short AVersion, string AName)
            {
                return new TElXMLOCSPRef(AVersion, AName);
            }
            
            public object @new(short AVersion)
            {
                return new TElXMLOCSPRef(AVersion);
            }
        }
    }
    
    /// <summary>
    /// Indexed list of OCSP references backed by an ArrayList. Index-checked accessors throw
    /// EElXMLAdESError when the index falls outside 0..Count-1.
    /// </summary>
    [ComVisible(true)]
    public class TElXMLOCSPRefs
    {
        protected ArrayList FOCSPRefs;
        
        protected int GetCount()
        {
            return FOCSPRefs.Count;
        }
        
        /// <summary>
        /// For example, with Count 2, indices 0 and 1 return items, while -1 or 2 throw with the
        /// index in the message.
        /// </summary>
        protected TElXMLOCSPRef GetOCSPRef(int Index)
        {
            TElXMLOCSPRef Result;
            if ((Index >= 0)&&(Index < Count))
                Result = FOCSPRefs[Index] as TElXMLOCSPRef;
            else
                throw new SBXMLDefs.EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
            return Result;
        }
        
        public TElXMLOCSPRefs()
        {
            FOCSPRefs = new ArrayList();
        }
        
        /// <summary>
        /// Shorthand that passes digest method 1 to the full overload.
        /// </summary>
        public int AddOCSP(SBOCSPClient.TElOCSPResponse OCSPResponse, bool ByKey, short AXAdESVersion)
        {
            return AddOCSP(OCSPResponse, ByKey, (short)1, AXAdESVersion);
        }
        
        /// <summary>
        /// Returns the new index, or -1 for a null response. The reference's digest covers the
        /// whole encoded response, and its identifier gets the response's production time and
        /// responder.
        /// </summary>
        public int AddOCSP(SBOCSPClient.TElOCSPResponse OCSPResponse, bool ByKey, short DigestMethod, short AXAdESVersion)
        {
            int Result;
            if (OCSPResponse == null)
            {
                Result = -1;
                return Result;
            }

            // Same two-pass Save as in IsMatch: the first call sizes the buffer and the second
            // fills it, so ResponseData ends up holding exactly the encoded response.
            int o = 0;
            byte[] ResponseData = null;
            OCSPResponse.Save(ref ResponseData, 0, ref o);
            SBUtils.__Global.SetLength(ref ResponseData, o);

            OCSPResponse.Save(ref ResponseData, 0, ref o);
            SBUtils.__Global.SetLength(ref ResponseData, o);

            TElXMLOCSPRef OCSPRef = new TElXMLOCSPRef(AXAdESVersion);
            // The method code is stored as a URI, while the digest itself is computed from the
            // numeric code.
            OCSPRef.DigestAlgAndValue.DigestMethod = SBXMLSec.__Global.DigestMethodToURI(DigestMethod);
            OCSPRef.DigestAlgAndValue.DigestValue = SBXMLSec.__Global.CalculateDigest(ResponseData, DigestMethod);
            OCSPRef.OCSPIdentifier.ProducedAtUTC = OCSPResponse.ProducedAt;
            // The name wins only when the responder has a name and ByKey is false. The type is set
            // only outside versions 1 and 2, because SetResponderIDType throws there.
            if ((OCSPResponse.ResponderID.Name.Count > 0)&&(!ByKey))
            {
                OCSPRef.OCSPIdentifier.ResponderID = SBXMLSec.__Global.FormatRDN(OCSPResponse.ResponderID.Name);
                if ((AXAdESVersion != 1)&&(AXAdESVersion != 2))
                    OCSPRef.OCSPIdentifier.ResponderIDType = 1;
            }
            else
            {
                // The key hash is used only when it is non-empty and ByKey is true. For example,
                // ByKey false with no responder name, or ByKey true with an empty hash, leaves
                // ResponderID unset.
                byte[] SHA1KeyHash = OCSPResponse.ResponderID.SHA1KeyHash;
                if (((SHA1KeyHash != null)? SHA1KeyHash.Length
                    : 0) > 0
                    && (ByKey))
                {
                    OCSPRef.OCSPIdentifier.ResponderID = SBXMLUtils.__Global.ConvertToBase64String(OCSPResponse.ResponderID.SHA1KeyHash);
                    if ((AXAdESVersion != 1)&&(AXAdESVersion != 2))
                        OCSPRef.OCSPIdentifier.ResponderIDType = 2;
                }
            }
            // Goes through Add, so the returned value is the ArrayList index of the new reference.
            return Add(OCSPRef);
        }
        
        /// <summary>
        /// A null reference is not stored, and -1 is returned in its place.
        /// </summary>
        public int Add(TElXMLOCSPRef AOCSPRef)
        {
            int Result;
            if (AOCSPRef != null)
                Result = FOCSPRefs.Add(AOCSPRef);
            else
                Result = -1;
            return Result;
        }
        
        /// <summary>
        /// Unlike Add, there is no null check or bounds check here; the ArrayList itself throws
        /// ArgumentOutOfRangeException for an index outside 0..Count.
        /// </summary>
        public void Insert(int Index, TElXMLOCSPRef AOCSPRef)
        {
            FOCSPRefs.Insert(Index, AOCSPRef);
        }
        
        /// <summary>
        /// Only in-range indices are removed; any other index throws EElXMLAdESError.
        /// </summary>
        public void Delete(int Index)
        {
            if ((Index >= 0)&&(Index < Count))
                FOCSPRefs.RemoveAt(Index);
            else
                throw new SBXMLDefs.EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
        }
        
        public void Clear()
        {
            FOCSPRefs.Clear();
        }

        #region Properties
        
        public int Count
        {
            get
            {
                return GetCount();
            }
        }
        
        [IndexerName("OCSPRef")]
        public TElXMLOCSPRef this[int Index]
        {
            get
            {
                return GetOCSPRef(Index);
            }
            
        }
        #endregion

    }
    
    [ComVisible(true)]
    public partial class TElXMLOtherRef : TElXMLAnyType
    {
        /// <summary>
        /// Adds no state of its own to TElXMLAnyType; the class exists so that other references
        /// have their own type and metaclass.
        /// </summary>
        public TElXMLOtherRef(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
        }
        
        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLOtherRef.MetaClass.instance;
        }
        
        new public class MetaClass: TElXMLAnyType.MetaClass
        {
            protected internal MetaClass()
                : base()
            {
            }
            
            static public MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly MetaClass instance = new MetaClass();
            
            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLOtherRef);
                }
            }
            
            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLOtherRef(AVersion, AName, SupportedV141);
            }
            
            public object @new(short AVersion, string AName)
            {
                return new TElXMLOtherRef(AVersion, AName);
            }
            
            public object @new(short AVersion)
            {
                return new TElXMLOtherRef(AVersion);
            }
        }
    }
    
    [ComVisible(true)]
    public partial class TElXMLCompleteRevocationRefs : TElXMLAdESElement
    {
        /// <summary>
        /// Value of the optional Id attribute, written only when it is non-empty.
        /// </summary>
        protected string FID;
        protected TElXMLCRLRefs FCRLRefs;
        protected TElXMLOCSPRefs FOCSPRefs;
        /// <summary>
        /// Holds TElXMLAnyType items. SaveToXML renames each item to OtherRef before writing it.
        /// </summary>
        protected TElXMLAnyTypeList FOtherRefs;
        
        /// <summary>
        /// The three lists are created once here and are only emptied afterwards, so the list
        /// properties need no setters.
        /// </summary>
        public TElXMLCompleteRevocationRefs(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
            FCRLRefs = new TElXMLCRLRefs();
            FOCSPRefs = new TElXMLOCSPRefs();
            FOtherRefs = new TElXMLAnyTypeList();
        }
        
        /// <summary>
        /// Empties the three lists. FID is not touched here; LoadFromXML replaces it from the Id
        /// attribute.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            FCRLRefs.Clear();
            FOCSPRefs.Clear();
            FOtherRefs.Clear();
        }
        
        /// <summary>
        /// Empty only when there is no Id and all three lists have no items.
        /// </summary>
        public override bool IsEmpty()
        {
            return String.IsNullOrEmpty(FID) && FCRLRefs.Count == 0 && FOCSPRefs.Count == 0 && FOtherRefs.Count == 0;
        }
        
        /// <summary>
        /// Each group's direct children are read in document order. Text and other non-element
        /// nodes, and elements with another local name, are skipped.
        /// </summary>
        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            Clear();
            if (Element == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML element available.");

            if (!((Element is SBXMLCore.TElXMLDOMElement) && (SBUtils.__Global.LowerCase(Element.LocalName) == SBUtils.__Global.LowerCase(FName)) && 
                (Element.NamespaceURI == FNamespaceURI)))
                throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");

            // A missing Id attribute leaves FID with whatever the element indexer returns for an
            // absent attribute.
            FXMLElement = Element;
            FID = Element["Id"];
            SBXMLCore.TElXMLDOMElement AppendixA = SBXMLSec.__Global.FindChildElementXAdES(Element, "CRLRefs", FNamespaceURI);
            if (AppendixA != null)
            {
                SBXMLCore.TElXMLDOMNode Node = AppendixA.FirstChild;
                while (Node != null)
                {
                    // The child's name is matched case-insensitively here, while its namespace is
                    // left to the child's own LoadFromXML.
                    if ((Node.NodeType == SBXMLDefs.__Global.DOM_ELEMENT_NODE) && (SBUtils.__Global.LowerCase(Node.LocalName) == "crlref"))
                    {
                        TElXMLCRLRef CRLRef = new TElXMLCRLRef(FVersion);
                        // If loading a child throws, that child is freed and the exception is
                        // rethrown. Items added before the failure stay in the lists.
                        try
                        {
                            CRLRef.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
                            FCRLRefs.Add(CRLRef);
                        }
                        catch
                        {
                            object crlr = CRLRef;
                            SBUtils.__Global.FreeAndNil(ref crlr);
                            CRLRef = (crlr as TElXMLCRLRef);
                            throw;
                        }  
                    }
                    Node = Node.NextSibling;
                }
            }
            
            // OCSP references are loaded the same way as CRL references. TElXMLOCSPRef.LoadFromXML
            // throws when the child's name or namespace does not match.
            AppendixA = SBXMLSec.__Global.FindChildElementXAdES(Element, "OCSPRefs", FNamespaceURI);
            if (AppendixA != null)
            {
                SBXMLCore.TElXMLDOMNode Node = AppendixA.FirstChild;
                while (Node != null)
                {
                    if ((Node.NodeType == SBXMLDefs.__Global.DOM_ELEMENT_NODE) && (SBUtils.__Global.LowerCase(Node.LocalName) == "ocspref"))
                    {
                        TElXMLOCSPRef OCSPRef = new TElXMLOCSPRef(FVersion);
                        try
                        {
                            OCSPRef.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
                            FOCSPRefs.Add(OCSPRef);
                        }
                        catch
                        {
                            object orr = OCSPRef;
                            SBUtils.__Global.FreeAndNil(ref orr);
                            OCSPRef = (orr as TElXMLOCSPRef);
                            throw;
                        }  
                    }
                    Node = Node.NextSibling;
                }
            }
            
            // Other references are loaded in the same pattern, and each becomes a TElXMLOtherRef.
            AppendixA = SBXMLSec.__Global.FindChildElementXAdES(Element, "OtherRefs", FNamespaceURI);
            if (AppendixA != null)
            {
                SBXMLCore.TElXMLDOMNode Node = AppendixA.FirstChild;
                while (Node != null)
                {
                    if ((Node.NodeType == SBXMLDefs.__Global.DOM_ELEMENT_NODE) && (SBUtils.__Global.LowerCase(Node.LocalName) == "otherref"))
                    {
                        TElXMLOtherRef OtherRef = new TElXMLOtherRef(FVersion);
                        try
                        {
                            OtherRef.LoadFromXML(Node as SBXMLCore.TElXMLDOMElement);
                            FOtherRefs.Add(OtherRef);
                        }
                        catch
                        {
                            object oref = OtherRef;
                            SBUtils.__Global.FreeAndNil(ref oref);
                            OtherRef = (oref as TElXMLOtherRef);
                            throw;
                        }  
                    }
                    Node = Node.NextSibling;
                }
            }
        }
        
        /// <summary>
        /// The groups are written in a fixed order (CRLRefs, then OCSPRefs, then OtherRefs), and a
        /// group with no items is left out entirely.
        /// </summary>
        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new SBXMLDefs.EElXMLAdESError("No XML document available.");

            SBXMLCore.TElXMLDOMElement Element = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = Element;
            if (!String.IsNullOrEmpty(FID))
                Element["Id"] = FID;

            SBXMLCore.TElXMLDOMElement AppendixA;
            int i, len;
            SBXMLCore.TElXMLDOMElement Element1;
            // With a formatter, Push(Element) and Pop() bracket the appending of the individual
            // references, and the CRLRefs wrapper is attached to Element only after Pop().
            if (FCRLRefs.Count > 0)
            {
                AppendixA = Document.CreateElementNS(FNamespaceURI, "CRLRefs");
                if (Formatter != null)
                    Formatter.Push(Element);
                // len is Count - 1 and the loop runs to len inclusive. For example, 3 references
                // give i = 0, 1, 2.
                len = FCRLRefs.Count - 1;
                for (i = 0; i <= len; i++)
                {
                    if (Formatter != null)
                        Formatter.AppendElement(AppendixA, FCRLRefs[i], Document);
                    else
                    {
                        Element1 = FCRLRefs[i].SaveToXML(Document);
                        AppendixA.AppendChild(Element1);
                    }
                }

                if (Formatter != null)
                {
                    Formatter.Pop();
                    Formatter.AppendElement(Element, AppendixA);
                }
                else
                    Element.AppendChild(AppendixA);
            }

            // Same wrapper-building pattern as for CRLRefs, but over the OCSP list.
            if (FOCSPRefs.Count > 0)
            {
                AppendixA = Document.CreateElementNS(FNamespaceURI, "OCSPRefs");
                if (Formatter != null)
                    Formatter.Push(Element);
                len = FOCSPRefs.Count - 1;
                for (i = 0; i <= len; i++)
                {
                    if (Formatter != null)
                        Formatter.AppendElement(AppendixA, FOCSPRefs[i], Document);
                    else
                    {
                        Element1 = FOCSPRefs[i].SaveToXML(Document);
                        AppendixA.AppendChild(Element1);
                    }
                }

                if (Formatter != null)
                {
                    Formatter.Pop();
                    Formatter.AppendElement(Element, AppendixA);
                }
                else
                    Element.AppendChild(AppendixA);
            }
            
            // Same pattern again for the other references, with a rename step before each save.
            if (FOtherRefs.Count > 0)
            {
                AppendixA = Document.CreateElementNS(FNamespaceURI, "OtherRefs");
                if (Formatter != null)
                    Formatter.Push(Element);
                len = FOtherRefs.Count - 1;
                for (i = 0; i <= len; i++)
                {
                    // Items in the list may carry any element name, so each one is forced to
                    // OtherRef before it is saved.
                    FOtherRefs[i].FName = "OtherRef";
                    if (Formatter != null)
                        Formatter.AppendElement(AppendixA, FOtherRefs[i], Document);
                    else
                    {
                        Element1 = FOtherRefs[i].SaveToXML(Document);
                        AppendixA.AppendChild(Element1);
                    }
                }
                if (Formatter != null)
                {
                    Formatter.Pop();
                    Formatter.AppendElement(Element, AppendixA);
                }
                else
                    Element.AppendChild(AppendixA);
            }
            
            return Element;
        }
        
        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLCompleteRevocationRefs.MetaClass.instance;
        }
        
        public string ID
        {
            get
            {
                return FID;
            }
            set
            {
                FID = value;
            }
        }
        
        public TElXMLCRLRefs CRLRefs
        {
            get
            {
                return FCRLRefs;
            }
        }
        
        public TElXMLOCSPRefs OCSPRefs
        {
            get
            {
                return FOCSPRefs;
            }
        }
        
        /// <summary>
        /// The list is returned directly, so items added through it are written by SaveToXML as
        /// OtherRef elements.
        /// </summary>
        public TElXMLAnyTypeList OtherRefs
        {
            get
            {
                return FOtherRefs;
            }
        }
        
        new public class MetaClass: TElXMLAdESElement.MetaClass
        {
            protected internal MetaClass()
                : base()
            {
            }
            
            static public MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly MetaClass instance = new MetaClass();
            
            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLCompleteRevocationRefs);
                }
            }
            
            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLCompleteRevocationRefs(AVersion, AName, SupportedV141);
            }
            
            public object @new(short AVersion, string AName)
            {
                return new TElXMLCompleteRevocationRefs(AVersion, AName);
            }
            
            public object @new(short AVersion)
            {
                return new TElXMLCompleteRevocationRefs(AVersion);
            }
        }
    }

}
