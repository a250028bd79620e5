/*
 * Models several XAdES signed-property elements (commitment type indications, signature production
 * place, certified roles and claimed roles) and converts them between object fields and XML DOM
 * elements. The commitment and production-place classes pair a LoadFromXML and a SaveToXML.
 * LoadFromXML clears the object first, checks the element's name and namespace, and then fills
 * fields from matching children. SaveToXML builds a new element in the given document and sends
 * each child either through an optional formatter or straight to AppendChild. Both methods record
 * the element they touched in FXMLElement. Nested MetaClass singletons report each element class's
 * runtime type and construct instances through @new. The list classes wrap ArrayList storage, and
 * the certificate list parses certificates from encapsulated data on demand and caches them beside
 * the base list.
 */
namespace SBXMLAdES {
    using SBXMLSec;
    using SBXMLCore;
    using SBXMLDefs;
    using SBX509;
    using SBSharedResource;
    using SBSHA;
    using SBUtils;
    using System;
    using System.Runtime.InteropServices;
    using System.Collections;

    [ComVisible(true)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TElXMLCommitmentTypeIndication : TElXMLAdESElement {
        /// <summary>
        /// When true, SaveToXML writes an empty AllSignedDataObjects marker and skips every
        /// ObjectReference entry; LoadFromXML sets it from the mere presence of that child and
        /// ignores its content.
        /// </summary>
        protected bool FAllSignedDataObjects;
        /// <summary>
        /// Created once in the constructor; callers change it in place through the get-only
        /// CommitmentTypeId property.
        /// </summary>
        protected TElXMLObjectIdentifier FCommitmentTypeId;
        /// <summary>
        /// LoadFromXML fills this with TElXMLCommitmentTypeQualifier items, and SaveToXML renames
        /// each item to CommitmentTypeQualifier before writing it.
        /// </summary>
        protected TElXMLAnyTypeList FCommitmentTypeQualifiers;
        /// <summary>
        /// Text of each ObjectReference child in document order; it is written back only while
        /// FAllSignedDataObjects is false.
        /// </summary>
        protected SBStringList.TElStringList FObjectReference;
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElXMLAdESElement.MetaClass {
            protected internal MetaClass() {
            }

            public static MetaClass Instance { 
                get  { 
                    return instance; 
                }
            }

            /// <summary>
            /// Built during static initialization; Instance and GetMetaClass both hand out this one
            /// object.
            /// </summary>
            internal static MetaClass instance = new MetaClass();

            public override Type ActualType { 
                get {
                    return typeof(TElXMLCommitmentTypeIndication);
                }
            }
            public override Object @new( short AVersion, String AName, bool SupportedV141) {
                return new TElXMLCommitmentTypeIndication (AVersion, AName, SupportedV141);
            }
            public Object @new(short AVersion, String AName) {
                return new TElXMLCommitmentTypeIndication (AVersion, AName);
            }
            public Object @new(short AVersion) {
                return new TElXMLCommitmentTypeIndication (AVersion);
            }
        };
        /// <summary>
        /// Returns the shared singleton, so base-class code can reach the concrete type and its
        /// factory without knowing the subclass.
        /// </summary>
        public override TElXMLAdESElement.MetaClass GetMetaClass() {
            return TElXMLCommitmentTypeIndication.MetaClass.instance;
        }

        /// <summary>
        /// The three child containers are created here and kept for the object's lifetime, so Clear
        /// empties them rather than replacing them and the properties never return null from a
        /// fresh object.
        /// </summary>
        public TElXMLCommitmentTypeIndication (short AVersion, String AName, bool SupportedV141) : base ( AVersion, AName, SupportedV141) {
            FCommitmentTypeId = new TElXMLObjectIdentifier ( AVersion, "CommitmentTypeId");
            FCommitmentTypeQualifiers = new TElXMLAnyTypeList (  );
            FObjectReference = new SBStringList.TElStringList (  );
        }

        /// <summary>
        /// Resets to exactly the state IsEmpty reports as empty: flag false, identifier cleared,
        /// both lists emptied.
        /// </summary>
        public override void  Clear() {
            base.Clear();
            FAllSignedDataObjects = false;
            FCommitmentTypeId.Clear();
            FCommitmentTypeQualifiers.Clear();
            FObjectReference.Clear();
        }

        /// <summary>
        /// Empty only when all four parts are unset: the flag is false, the identifier reports
        /// empty, and both lists hold zero entries.
        /// </summary>
        public override bool IsEmpty() {
            return !(FAllSignedDataObjects) && FCommitmentTypeId.IsEmpty() && FCommitmentTypeQualifiers.Count == 0 && FObjectReference.Count == 0;
        }

        public override void  LoadFromXML(SBXMLCore.TElXMLDOMElement Element) {
            TElXMLDOMElement ItemElement;
            TElXMLDOMNode ItemNode;
            TElXMLCommitmentTypeQualifier Qualifier;
            // Clearing comes before validation, so a rejected element leaves the object empty
            // rather than holding earlier contents.
            Clear();
            if (Element == null) {
                throw new EElXMLAdESError("No XML element available.");
            }
            // Since && binds tighter than ||, this reads as (non-null and name differs) or
            // namespace differs. The name compare ignores case and the namespace compare is exact.
            // For example, "commitmenttypeindication" passes when FName is
            // "CommitmentTypeIndication" and the namespace matches, but the correctly cased name
            // fails in any other namespace.
            if ((Element as SBXMLCore.TElXMLDOMElement) != null && !SBUtils.__Global.SameText(Element.LocalName, FName) || Element.NamespaceURI != FNamespaceURI) {
                throw new EElXMLAdESError("Invalid XML element.");
            }
            // Set before any child is read, so it stays set even if a nested qualifier load later
            // throws.
            FXMLElement = Element;
            ItemElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "CommitmentTypeId", FNamespaceURI);
            if (ItemElement != null) {
                FCommitmentTypeId.LoadFromXML(ItemElement);
            }
            ItemElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "AllSignedDataObjects", FNamespaceURI);
            if (ItemElement != null) {
                FAllSignedDataObjects = true;
            }
            // Scans direct children only, matching on the lowercased local name with no namespace
            // check, unlike the FindChildElementXAdES lookups; node type 1 is the DOM element node
            // type.
            ItemNode = Element.FirstChild;
            while (ItemNode != null) {
                if (ItemNode.NodeType == 1 && SBUtils.__Global.LowerCase(ItemNode.LocalName) == "objectreference") {
                    // If AllSignedDataObjects is also present, both are loaded, but SaveToXML then
                    // writes only the flag and drops these references.
                    FObjectReference.Add(SBXMLUtils.__Global.GetStrictTextFromXMLElement(ItemNode as SBXMLCore.TElXMLDOMElement));
                }
                ItemNode = ItemNode.NextSibling;
            }
            ItemElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "CommitmentTypeQualifiers", FNamespaceURI);
            if (ItemElement != null) {
                ItemNode = ItemElement.FirstChild;
                while (ItemNode != null) {
                    if (ItemNode.NodeType == 1 && SBUtils.__Global.LowerCase(ItemNode.LocalName) == "commitmenttypequalifier") {
                        // Each qualifier takes this element's version so nested lookups use the
                        // same XAdES namespace rules.
                        Qualifier = new TElXMLCommitmentTypeQualifier ( FVersion);
                        // A qualifier that fails to load is freed before the exception propagates;
                        // qualifiers added earlier in the loop stay in the list.
                        try {
                            Qualifier.LoadFromXML(ItemNode as SBXMLCore.TElXMLDOMElement);
                            FCommitmentTypeQualifiers.Add(Qualifier);
                        } catch (Exception ) {
                            object QualifierObj = Qualifier;
                            SBUtils.__Global.FreeAndNil(ref QualifierObj);
                            throw;
                        }
                    }
                    ItemNode = ItemNode.NextSibling;
                }
            }
        }

        /// <summary>
        /// Produces children in a fixed order: CommitmentTypeId, then either AllSignedDataObjects
        /// or the ObjectReference elements, then the CommitmentTypeQualifiers wrapper if there are
        /// qualifiers. With a formatter every append goes through it; otherwise children are
        /// appended directly.
        /// </summary>
        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter) {
            SBXMLCore.TElXMLDOMElement Qualifiers = default(SBXMLCore.TElXMLDOMElement);
            TElXMLAnyType Qualifier;
            TElXMLDOMElement Element;
            TElXMLDOMElement ResultElement;
            int I;
            if (Document == null) {
                throw new EElXMLAdESError("No XML document available.");
            }
            ResultElement = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = ResultElement;
            if (Formatter != null) {
                // The identifier is written whether or not it is empty; the other parts depend on
                // their state.
                Formatter.AppendElement(ResultElement, FCommitmentTypeId, Document);
            } else {
                Element = FCommitmentTypeId.SaveToXML(Document);
                ResultElement.AppendChild(Element);
            }
            if (FAllSignedDataObjects) {
                Element = Document.CreateElementNS(FNamespaceURI, "AllSignedDataObjects");
                if (Formatter != null) {
                    Formatter.AppendElement(ResultElement, Element);
                } else {
                    ResultElement.AppendChild(Element);
                }
            } else {
                // With three stored references this emits three sibling ObjectReference elements
                // in list order, each holding one string as text.
                for (I = 0; I <= FObjectReference.Count - 1; I++) {
                    Element = Document.CreateElementNS(FNamespaceURI, "ObjectReference");
                    if (Formatter != null) {
                        Formatter.AppendElementWithText(ResultElement, Element, FObjectReference[I], 0);
                    } else {
                        SBXMLUtils.__Global.AddTextToXMLElement(FObjectReference[I], Element);
                        ResultElement.AppendChild(Element);
                    }
                }
            }
            // The wrapper is left out entirely when the list has zero qualifiers.
            if (FCommitmentTypeQualifiers.Count > 0) {
                Qualifiers = Document.CreateElementNS(FNamespaceURI, "CommitmentTypeQualifiers");
                if (Formatter != null) {
                    // Push pairs with the Pop below; between them the qualifiers are appended into
                    // the wrapper, and the wrapper itself is attached to ResultElement only after
                    // Pop.
                    Formatter.Push(ResultElement);
                }
                for (I = 0; I <= FCommitmentTypeQualifiers.Count - 1; I++) {
                    Qualifier = FCommitmentTypeQualifiers[I];
                    // This overwrites the stored item's name, so every item keeps the name
                    // CommitmentTypeQualifier after a save, whatever it held before.
                    Qualifier.FName = "CommitmentTypeQualifier";
                    if (Formatter != null) {
                        Formatter.AppendElement(Qualifiers, Qualifier, Document);
                    } else {
                        Element = Qualifier.SaveToXML(Document);
                        Qualifiers.AppendChild(Element);
                    }
                }
                if (Formatter != null) {
                    Formatter.Pop();
                    Formatter.AppendElement(ResultElement, Qualifiers);
                } else {
                    ResultElement.AppendChild(Qualifiers);
                }
            }
            return ResultElement;
        }

        public bool AllSignedDataObjects { 
            get { return FAllSignedDataObjects;}
            set { FAllSignedDataObjects = value;}
        }

        public TElXMLObjectIdentifier CommitmentTypeId { 
            get { return FCommitmentTypeId;}
        }

        public TElXMLAnyTypeList CommitmentTypeQualifiers { 
            get { return FCommitmentTypeQualifiers;}
        }

        public SBStringList.TElStringList ObjectReference { 
            get { return FObjectReference;}
        }
    }

    /// <summary>
    /// Ordered list of commitment type indications over an ArrayList; Clear and Delete only drop
    /// the references and do not dispose the items.
    /// </summary>
    [ComVisible(true)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElXMLCommitmentTypeIndicationList  {
        protected System.Collections.ArrayList FCommitmentTypeIndications;
        protected int GetCount() {
            return FCommitmentTypeIndications.Count;
        }

        protected TElXMLCommitmentTypeIndication GetCommitmentTypeIndication(int Index) {
            TElXMLCommitmentTypeIndication Result = default(TElXMLCommitmentTypeIndication);
            // Valid indices are 0 to Count-1; anything else raises EElXMLAdESError carrying the
            // bad index.
            if (Index >= 0 && Index < Count) {
                Result = FCommitmentTypeIndications[Index] as TElXMLCommitmentTypeIndication;
            } else {
                throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
            }
            return Result;
        }


        public TElXMLCommitmentTypeIndicationList() : base() {
			FCommitmentTypeIndications = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Returns the new item's index from ArrayList.Add, or -1 with nothing stored when the
        /// argument is null.
        /// </summary>
        public int Add(TElXMLCommitmentTypeIndication ACommitmentTypeIndication) {
            int Result = 0;
            if (ACommitmentTypeIndication != null) {
                Result = FCommitmentTypeIndications.Add(ACommitmentTypeIndication);
            } else {
                Result = -1;
            }
            return Result;
        }

        /// <summary>
        /// Forwards to ArrayList.Insert, which takes Index from 0 through Count (Count appends) and
        /// throws ArgumentOutOfRangeException beyond that.
        /// </summary>
        public void Insert(int Index, TElXMLCommitmentTypeIndication ACommitmentTypeIndication) {
            FCommitmentTypeIndications.Insert(Index, ACommitmentTypeIndication);
        }

        /// <summary>
        /// Uses the same bounds rule and error as the indexer; later items shift down by one.
        /// </summary>
        public void Delete(int Index) {
            if (Index >= 0 && Index < Count) {
                FCommitmentTypeIndications.RemoveAt(Index);
            } else {
                throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
            }
        }

        public void Clear() {
            FCommitmentTypeIndications.Clear();
        }

        public int Count { 
            get { return GetCount();}
        }

        [System.Runtime.CompilerServices.IndexerName("CommitmentTypeIndication")]
        public TElXMLCommitmentTypeIndication this[int Index] { 
            get { return GetCommitmentTypeIndication(Index);}
        }
    }

    [ComVisible(true)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TElXMLSignatureProductionPlace : TElXMLAdESElement {
        /// <summary>
        /// The four place parts are independent optional strings; a null or empty value means the
        /// part is absent and is not written.
        /// </summary>
        protected string FPostalCode;
        protected string FStateOrProvince;
        protected string FCountryName;
        protected string FCity;
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElXMLAdESElement.MetaClass {
            protected internal MetaClass() {
            }

            public static MetaClass Instance { 
                get  { 
                    return instance; 
                }
            }

            internal static MetaClass instance = new MetaClass();

            public override Type ActualType { 
                get {
                    return typeof(TElXMLSignatureProductionPlace);
                }
            }
            public override Object @new( short AVersion, String AName, bool SupportedV141) {
                return new TElXMLSignatureProductionPlace (AVersion, AName, SupportedV141);
            }
            public Object @new(short AVersion, String AName) {
                return new TElXMLSignatureProductionPlace (AVersion, AName);
            }
            public Object @new(short AVersion) {
                return new TElXMLSignatureProductionPlace (AVersion);
            }
        };
        public override TElXMLAdESElement.MetaClass GetMetaClass() {
            return TElXMLSignatureProductionPlace.MetaClass.instance;
        }

        /// <summary>
        /// The strings start as null, which IsEmpty and SaveToXML treat the same as the empty
        /// strings Clear assigns.
        /// </summary>
        public TElXMLSignatureProductionPlace (short AVersion, String AName, bool SupportedV141) : base ( AVersion, AName, SupportedV141) {
        }

        /// <summary>
        /// A source of any other type is rejected before anything is copied; the base state is
        /// copied first, then the four strings.
        /// </summary>
        public override void  Assign(TElXMLAdESElement Source) {
            if (!(Source is TElXMLSignatureProductionPlace)) {
                throw new EElXMLAdESError("Invalid type cast");
            }
            base.Assign(Source);
            FCity = (Source as TElXMLSignatureProductionPlace).FCity;
            FStateOrProvince = (Source as TElXMLSignatureProductionPlace).FStateOrProvince;
            FPostalCode = (Source as TElXMLSignatureProductionPlace).FPostalCode;
            FCountryName = (Source as TElXMLSignatureProductionPlace).FCountryName;
        }

        /// <summary>
        /// Uses empty strings rather than null; both count as absent everywhere in this class.
        /// </summary>
        public override void  Clear() {
            base.Clear();
            FCity = "";
            FStateOrProvince = "";
            FPostalCode = "";
            FCountryName = "";
        }

        public override bool IsEmpty() {
            return String.IsNullOrEmpty(FCity) && String.IsNullOrEmpty(FStateOrProvince) && String.IsNullOrEmpty(FPostalCode) && String.IsNullOrEmpty(FCountryName);
        }

        /// <summary>
        /// Each part is optional: a missing child leaves that field as the empty string Clear
        /// assigned.
        /// </summary>
        public override void  LoadFromXML(SBXMLCore.TElXMLDOMElement Element) {
            TElXMLDOMElement ItemElement;
            Clear();
            if (Element == null) {
                throw new EElXMLAdESError("No XML element available.");
            }
            // Same check as in the commitment element: the name matches ignoring case, the
            // namespace must match exactly.
            if ((Element as SBXMLCore.TElXMLDOMElement) != null && !SBUtils.__Global.SameText(Element.LocalName, FName) || Element.NamespaceURI != FNamespaceURI) {
                throw new EElXMLAdESError("Invalid XML element.");
            }
            FXMLElement = Element;
            // Children are looked up by name with FindChildElementXAdES in this element's
            // namespace, so their order in the source does not matter.
            ItemElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "City", FNamespaceURI);
            if (ItemElement != null) {
                FCity = SBXMLUtils.__Global.GetStrictTextFromXMLElement(ItemElement);
            }
            ItemElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "StateOrProvince", FNamespaceURI);
            if (ItemElement != null) {
                FStateOrProvince = SBXMLUtils.__Global.GetStrictTextFromXMLElement(ItemElement);
            }
            ItemElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "PostalCode", FNamespaceURI);
            if (ItemElement != null) {
                FPostalCode = SBXMLUtils.__Global.GetStrictTextFromXMLElement(ItemElement);
            }
            ItemElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "CountryName", FNamespaceURI);
            if (ItemElement != null) {
                FCountryName = SBXMLUtils.__Global.GetStrictTextFromXMLElement(ItemElement);
            }
        }

        /// <summary>
        /// Writes only the non-empty parts, always in the order City, StateOrProvince, PostalCode,
        /// CountryName. For example, with only City and CountryName set the result has exactly
        /// those two children. With every part empty, the result is a childless element.
        /// </summary>
        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter) {
            // One variable is reused for each part's child element, since each is appended before
            // the next is created.
            TElXMLDOMElement Element = default(TElXMLDOMElement);
            TElXMLDOMElement ResultElement;
            if (Document == null) {
                throw new EElXMLAdESError("No XML document available.");
            }
            ResultElement = Document.CreateElementNS(FNamespaceURI, FName);
            FXMLElement = ResultElement;
            if (!String.IsNullOrEmpty(FCity)) {
                Element = Document.CreateElementNS(FNamespaceURI, "City");
                if (Formatter != null) {
                    Formatter.AppendElementWithText(ResultElement, Element, FCity, 0);
                } else {
                    SBXMLUtils.__Global.AddTextToXMLElement(FCity, Element);
                    ResultElement.AppendChild(Element);
                }
            }
            if (!String.IsNullOrEmpty(FStateOrProvince)) {
                Element = Document.CreateElementNS(FNamespaceURI, "StateOrProvince");
                if (Formatter != null) {
                    Formatter.AppendElementWithText(ResultElement, Element, FStateOrProvince, 0);
                } else {
                    SBXMLUtils.__Global.AddTextToXMLElement(FStateOrProvince, Element);
                    ResultElement.AppendChild(Element);
                }
            }
            if (!String.IsNullOrEmpty(FPostalCode)) {
                Element = Document.CreateElementNS(FNamespaceURI, "PostalCode");
                if (Formatter != null) {
                    Formatter.AppendElementWithText(ResultElement, Element, FPostalCode, 0);
                } else {
                    SBXMLUtils.__Global.AddTextToXMLElement(FPostalCode, Element);
                    ResultElement.AppendChild(Element);
                }
            }
            if (!String.IsNullOrEmpty(FCountryName)) {
                Element = Document.CreateElementNS(FNamespaceURI, "CountryName");
                if (Formatter != null) {
                    Formatter.AppendElementWithText(ResultElement, Element, FCountryName, 0);
                } else {
                    SBXMLUtils.__Global.AddTextToXMLElement(FCountryName, Element);
                    ResultElement.AppendChild(Element);
                }
            }
            return ResultElement;
        }

        public string City { 
            get { return FCity;}
            set { FCity = value;}
        }

        public string StateOrProvince { 
            get { return FStateOrProvince;}
            set { FStateOrProvince = value;}
        }

        public string PostalCode { 
            get { return FPostalCode;}
            set { FPostalCode = value;}
        }

        public string CountryName { 
            get { return FCountryName;}
            set { FCountryName = value;}
        }
    }

    /// <summary>
    /// Keeps the raw encapsulated data in the base list and a parallel cache of parsed certificates
    /// in FCerts, using the same index. Each cache entry is filled the first time that index is
    /// read.
    /// </summary>
    [ComVisible(true)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElXMLEncapsulatedX509Certificates : TElXMLEncapsulatedPKIDataList  {
        /// <summary>
        /// May be shorter than the base list; a missing or null slot means that index has not been
        /// parsed yet.
        /// </summary>
        protected System.Collections.ArrayList FCerts;
        /// <summary>
        /// Factory hook for AddCertificate; overriding it changes the element type stored for each
        /// certificate, as the certified-roles list does.
        /// </summary>
        protected virtual TElXMLEncapsulatedPKIData CreatePKIData(short AXAdESVersion) {
            return new TElXMLEncapsulatedPKIData ( AXAdESVersion);
        }

        protected TElX509Certificate GetCertificate(int Index) {
            TElX509Certificate Result = default(TElX509Certificate);
            TElXMLEncapsulatedPKIData PKIData;
            TElX509Certificate Cert;
            // Bounds are checked against the base list's Count, not the cache's.
            if (Index < 0 || Index >= Count) {
                throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
            }
            // Pads the cache with nulls up to Index. For example, Index 3 with FCerts.Count 1 adds
            // three nulls, bringing Count to 4, so FCerts[3] can be read and written.
            while (Index >= FCerts.Count) {
                FCerts.Add(null);
            }
            Result = FCerts[Index] as TElX509Certificate;
            // On first access the certificate is parsed from the stored bytes, and a null Data is
            // passed with length 0. Success caches the certificate for later calls. Failure frees
            // it and rethrows, leaving the slot null so the next access tries again.
            if (Result == null) {
                PKIData = GetPKIData(Index);
                Cert = new TElX509Certificate ( null);
                try {
                    Cert.LoadFromBuffer(PKIData.Data, 0, PKIData.Data != null ? PKIData.Data.Length : 0);
                    FCerts[Index] = Cert;
                    Result = Cert;
                } catch (Exception ) {
                    object CertObj = Cert;
                    SBUtils.__Global.FreeAndNil(ref CertObj);
                    throw;
                }
            }
            return Result;
        }


        public TElXMLEncapsulatedX509Certificates() : base() {
			FCerts = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Stores the certificate's binary form rather than the object, so the indexer later parses
        /// its own separate certificate from those bytes. Encoding is set to 1 for any version
        /// other than 1 and left at the element's default for version 1. Returns the index that Add
        /// gives the new data element.
        /// </summary>
        public int AddCertificate(SBX509.TElX509Certificate ACert, short AXAdESVersion) {
            int Result = 0;
            byte[] CertBin = default(byte[]);
            TElXMLEncapsulatedPKIData PKIData;
            CertBin = ACert.CertificateBinary;
            PKIData = CreatePKIData(AXAdESVersion);
            PKIData.Data = CertBin;
            if (AXAdESVersion != 1) {
                PKIData.Encoding = 1;
            }
            Result = Add(PKIData);
            return Result;
        }

        /// <summary>
        /// Disposes each cached certificate before emptying the cache, because the indexer created
        /// them. The null check lets Clear run before FCerts has been assigned.
        /// </summary>
        public override void  Clear() {
            int I;
            base.Clear();
            if (FCerts != null) {
                for (I = 0; I <= FCerts.Count - 1; I++) {
                    if (FCerts[I] != null) {
                        (FCerts[I] as TElX509Certificate).Dispose();
                        FCerts[I] = null;
                    }
                }
                FCerts.Clear();
            }
        }

        /// <summary>
        /// Returns the cached parsed certificate; the list keeps it and disposes it in Clear, so
        /// callers should not dispose it themselves.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Certificates")]
        public TElX509Certificate this[int Index] { 
            get { return GetCertificate(Index);}
        }
    }

    [ComVisible(true)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TElXMLCertifiedRole : TElXMLEncapsulatedPKIData {
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElXMLEncapsulatedPKIData.MetaClass {
            protected internal MetaClass() {
            }

            public static MetaClass Instance { 
                get  { 
                    return instance; 
                }
            }

            internal static MetaClass instance = new MetaClass();

            public override Type ActualType { 
                get {
                    return typeof(TElXMLCertifiedRole);
                }
            }
            public override Object @new( short AVersion, String AName, bool SupportedV141) {
                return new TElXMLCertifiedRole (AVersion, AName, SupportedV141);
            }
            public Object @new(short AVersion, String AName) {
                return new TElXMLCertifiedRole (AVersion, AName);
            }
            public Object @new(short AVersion) {
                return new TElXMLCertifiedRole (AVersion);
            }
        };
        public override TElXMLAdESElement.MetaClass GetMetaClass() {
            return TElXMLCertifiedRole.MetaClass.instance;
        }

        /// <summary>
        /// Adds no state of its own; only its metaclass and type set it apart from plain
        /// encapsulated data.
        /// </summary>
        public TElXMLCertifiedRole (short AVersion, String AName, bool SupportedV141) : base ( AVersion, AName, SupportedV141) {
        }

    }

    [ComVisible(true)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElXMLCertifiedRolesList : TElXMLEncapsulatedX509Certificates  {
        /// <summary>
        /// Makes the inherited AddCertificate store each certificate as a certified-role element.
        /// </summary>
        protected override TElXMLEncapsulatedPKIData CreatePKIData(short AXAdESVersion) {
            return new TElXMLCertifiedRole ( AXAdESVersion);
        }

        public TElXMLCertifiedRolesList() : base() {
        }
    }

    [ComVisible(true)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public partial class TElXMLClaimedRole : TElXMLAnyType {
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public class MetaClass : TElXMLAnyType.MetaClass {
            protected internal MetaClass() {
            }

            public static MetaClass Instance { 
                get  { 
                    return instance; 
                }
            }

            internal static MetaClass instance = new MetaClass();

            public override Type ActualType { 
                get {
                    return typeof(TElXMLClaimedRole);
                }
            }
            public override Object @new( short AVersion, String AName, bool SupportedV141) {
                return new TElXMLClaimedRole (AVersion, AName, SupportedV141);
            }
            public Object @new(short AVersion, String AName) {
                return new TElXMLClaimedRole (AVersion, AName);
            }
            public Object @new(short AVersion) {
                return new TElXMLClaimedRole (AVersion);
            }
        };
        public override TElXMLAdESElement.MetaClass GetMetaClass() {
            return TElXMLClaimedRole.MetaClass.instance;
        }

        public TElXMLClaimedRole (short AVersion, String AName, bool SupportedV141) : base ( AVersion, AName, SupportedV141) {
        }

    }

    [ComVisible(true)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElXMLClaimedRolesList : TElXMLAnyTypeList  {
        /// <summary>
        /// Wraps Text in a namespace-less element named "temp" created by OwnerDocument, stores
        /// that element as the role's Value, and adds the role, returning its index. OwnerDocument
        /// is used without a null check. For example, Text "Manager" gives a Value of a temp
        /// element holding that single text node.
        /// </summary>
        public int AddText(short AVersion, SBXMLCore.TElXMLDOMDocument OwnerDocument, string Text) {
            int Result = 0;
            TElXMLClaimedRole XMLRole;
            XMLRole = new TElXMLClaimedRole ( AVersion);
            XMLRole.Value = OwnerDocument.CreateElement("temp");
            XMLRole.Value.AppendChild(OwnerDocument.CreateTextNode(Text));
            Result = Add(XMLRole);
            return Result;
        }

        public TElXMLClaimedRolesList() : base() {
        }
    }

    }
