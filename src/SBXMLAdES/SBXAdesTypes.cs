/*
 * Models four XAdES property elements and a list of time-stamp validation data as objects that
 * load from and save to the library's DOM elements. Each element class follows the same cycle:
 * LoadFromXML first calls Clear, then checks the element's local name case-insensitively against
 * FName and its namespace against FNamespaceURI, then reads attributes and children into fields.
 * SaveToXML builds a new element in a given document and either hands each child to an optional
 * formatter or appends it directly. The FVersion value chosen at construction decides which list
 * types are built and which attributes and children are read or always written. Each type has a
 * nested MetaClass singleton that acts as its factory.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBXMLAdES {
    using SBUtils;
    using SBXMLDefs;
    using SBXMLCore;

    /// <summary>
    /// This component represents the &lt;TimeStampValidationData&gt; XAdES element.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [ComVisible(true)]
    public partial class TElXMLTimeStampValidationData : TElXMLAdESElement {
        /// <summary>
        /// Id attribute value; null and empty both count as absent in IsEmpty and SaveToXML.
        /// </summary>
        protected string FID;
        protected string FURI;
        /// <summary>
        /// Created on the first read of CertificateValues and null until then; IsEmpty and
        /// SaveToXML treat null as empty.
        /// </summary>
        protected TElXMLCertificateValues FCertificateValues;
        protected TElXMLRevocationValues FRevocationValues;

        /// <summary>
        /// Lazy getter: builds the child with this element's FVersion on first use and returns the
        /// same object afterwards, so a loaded or caller-filled child is reused rather than
        /// replaced.
        /// </summary>
        protected TElXMLCertificateValues GetCertificateValues() {
            if (FCertificateValues == null) {
                FCertificateValues = new TElXMLCertificateValues((short)FVersion);
            }
            return FCertificateValues;
        }

        /// <summary>
        /// Same lazy pattern as GetCertificateValues, applied to the revocation child.
        /// </summary>
        protected TElXMLRevocationValues GetRevocationValues() {
            if (FRevocationValues == null) {
                FRevocationValues = new TElXMLRevocationValues((short)FVersion);
            }
            return FRevocationValues;
        }

        /// <summary>
        /// Adds no initialisation of its own; both children are created lazily by their getters.
        /// </summary>
        public TElXMLTimeStampValidationData(short AVersion, string AName, bool SupportedV141)
            : base(AVersion, AName, SupportedV141) {
        }

        /// <summary>
        /// Clears the component contents.
        /// </summary>
        public override void Clear() {
            // Base state is reset first, then the string fields and both lazily created children.
            base.Clear();
            FID = "";
            FURI = "";
            // FreeAndNil takes the reference by ref through an object variable, and the result is
            // cast back into the field. The lazy getters and the null checks in IsEmpty and
            // SaveToXML cover a field left null by that call.
            object freed = FCertificateValues;
            SBUtils.__Global.FreeAndNil(ref freed);
            FCertificateValues = freed as TElXMLCertificateValues;
            freed = FRevocationValues;
            SBUtils.__Global.FreeAndNil(ref freed);
            FRevocationValues = freed as TElXMLRevocationValues;
        }

        /// <summary>
        /// Checks whether the component contents is empty.
        /// </summary>
        /// <returns> True if the component does not contain any XAdES data. </returns>
        public override bool IsEmpty() {
            // True only when both strings are null or empty and each child is either not yet
            // created or itself empty. Example: if ID is empty and CertificateValues was read once
            // but nothing was loaded into it, the result is still true.
            return string.IsNullOrEmpty(FID) && string.IsNullOrEmpty(FURI)
                && (FCertificateValues == null ? true : FCertificateValues.IsEmpty())
                && (FRevocationValues == null ? true : FRevocationValues.IsEmpty());
        }

        /// <summary>
        /// Loads the component from an XML element.
        /// </summary>
        /// <param name="Element"> XML element from which the component should be loaded. </param>
        public override void LoadFromXML(TElXMLDOMElement Element) {
            // Clear runs before the null and name checks, so a failed load leaves the object
            // cleared instead of holding its previous content.
            Clear();

            if (Element == null)
                throw new EElXMLAdESError("No XML element available.");

            // The local name is compared case-insensitively against FName, while the namespace
            // must match FNamespaceURI exactly.
            if (((Element is TElXMLDOMElement) && ((SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(this.FName)))) || (Element.NamespaceURI != this.FNamespaceURI))
                throw new EElXMLAdESError("Invalid XML element.");

            // Keeps a reference to the source element on the object.
            this.FXMLElement = Element;
            this.FID = Element["Id"];
            this.FURI = Element["URI"];

            // Children are looked up under the fixed v1.3.2 namespace string rather than
            // FNamespaceURI. A child in another namespace is therefore not found, and its field
            // stays as Clear left it.
            TElXMLDOMElement childElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "CertificateValues", "http://uri.etsi.org/01903/v1.3.2#");
            // Reading the property goes through the lazy getter, so the child is created with
            // FVersion and then loaded.
            if (childElement != null)
                this.CertificateValues.LoadFromXML(childElement);

            childElement = SBXMLSec.__Global.FindChildElementXAdES(Element, "RevocationValues", "http://uri.etsi.org/01903/v1.3.2#");
            if (childElement != null)
                this.RevocationValues.LoadFromXML(childElement);
        }

        /// <summary>
        /// Saves the component to an XML element.
        /// </summary>
        /// <param name="Document"> XML document which will own the new element. </param>
        /// <param name="Formatter"> Custom XML formatter allowing &lt;ES-C&gt; XAdES element formatting. </param>
        /// <returns> The created element. </returns>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
            // Unlike LoadFromXML, this does not call Clear or change any field, and FXMLElement is
            // not updated here.
            if (Document == null)
                throw new EElXMLAdESError("No XML document available.");

            // The new element takes this object's FName and FNamespaceURI, so the output uses the
            // name the object was constructed with, not the case of a loaded element.
            TElXMLDOMElement element = Document.CreateElementNS(this.FNamespaceURI, this.FName);

            // Id and URI are written only when not empty, like the other classes here.
            if (!string.IsNullOrEmpty(FID))
                element["Id"] = FID;
            if (!string.IsNullOrEmpty(FURI))
                element["URI"] = FURI;

            // A child that is null or empty is not written, so saving right after Clear yields an
            // empty element.
            if ((FCertificateValues != null) && !FCertificateValues.IsEmpty()) {
                // With a formatter, the formatter appends the child; without one, the child builds
                // its own element in the same document and that element is appended directly.
                if (Formatter != null)
                    Formatter.AppendElement(element, FCertificateValues, Document);
                else {
                    TElXMLDOMElement childElement = FCertificateValues.SaveToXML(Document);
                    element.AppendChild(childElement);
                }
            }

            // Revocation values are appended after certificate values, so the output order is
            // fixed.
            if ((FRevocationValues != null) && !FRevocationValues.IsEmpty()) {
                if (Formatter != null)
                    Formatter.AppendElement(element, FRevocationValues, Document);
                else {
                    TElXMLDOMElement childElement = FRevocationValues.SaveToXML(Document);
                    element.AppendChild(childElement);
                }
            }

            return element;
        }

        /// <summary>
        /// Returns the shared MetaClass singleton for this type.
        /// </summary>
        public override TElXMLAdESElement.MetaClass GetMetaClass() {
            return TElXMLTimeStampValidationData.MetaClass.instance;
        }

        #region Properties

        /// <summary>
        /// Plain field access with no validation on set.
        /// </summary>
        public string ID { get { return FID; } set { FID = value; } }

        public string URI { get { return FURI; } set { FURI = value; } }

        /// <summary>
        /// Reading never returns null because the getter creates the child on demand. The setter
        /// stores the given object as is, and if null is set, the next read creates a fresh child.
        /// </summary>
        public TElXMLCertificateValues CertificateValues {
            get {
                return GetCertificateValues();
            }

            set {
                FCertificateValues = value;
            }
        }

        public TElXMLRevocationValues RevocationValues {
            get {
                return GetRevocationValues();
            }

            set {
                FRevocationValues = value;
            }
        }

        #endregion

        #region MetaClass Nested Class

        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public new class MetaClass : TElXMLAdESElement.MetaClass {
            protected internal MetaClass() { }

            static public TElXMLTimeStampValidationData.MetaClass Instance {
                get { return instance; }
            }

            /// <summary>
            /// Built once by the static initializer; Instance and GetMetaClass both return this
            /// object.
            /// </summary>
            internal static readonly new TElXMLTimeStampValidationData.MetaClass instance = new TElXMLTimeStampValidationData.MetaClass();

            public override Type ActualType { get { return typeof(TElXMLTimeStampValidationData); } }

            /// <summary>
            /// Overrides the base factory. The two shorter overloads hide the base ones with new,
            /// so which method runs for those depends on the static type of the reference used to
            /// call it.
            /// </summary>
            public override object @new(short AVersion, string AName, bool SupportedV141) {
                return new TElXMLTimeStampValidationData(AVersion, AName, SupportedV141);
            }

            new public object @new(short AVersion, string AName) {
                return new TElXMLTimeStampValidationData(AVersion, AName);
            }

            new public object @new(short AVersion) {
                return new TElXMLTimeStampValidationData(AVersion);
            }
        }

        #endregion
    }

    /// <summary>
    /// This component represents a list of the &lt;TimeStampValidationData&gt; XAdES elements.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [ComVisible(true)]
    public class TElXMLTimeStampValidationDataList {
        /// <summary>
        /// Created in the constructor and never replaced, so it is never null; entries are cast
        /// back with as when read.
        /// </summary>
        protected ArrayList FTSPValidationDataList;
        protected int GetCount() {
            return FTSPValidationDataList.Count;
        }

        /// <summary>
        /// Checks the index against Count. With three entries, indexes 0 to 2 return an entry and
        /// index 3 throws an EElXMLAdESError whose text includes the index. The as cast yields null
        /// for an entry of another type.
        /// </summary>
        protected TElXMLTimeStampValidationData GetTimeStampValidationData(int Index) {
            if ((Index >= 0) && (Index < Count))
                return FTSPValidationDataList[Index] as TElXMLTimeStampValidationData;
            else throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
        }

        /// <summary>
        /// Constructs the &lt;TimeStampValidationDataList&gt; list object.
        /// </summary>
        public TElXMLTimeStampValidationDataList() {
            FTSPValidationDataList = new ArrayList();
        }

        /// <summary>
        /// Adds the &lt;TimeStampValidationData&gt; element to the list.
        /// </summary>
        /// <returns> Added element index. </returns>
        public int Add(TElXMLTimeStampValidationData ATSPValidationData) {
            // A null argument is not stored and -1 is returned; otherwise ArrayList.Add returns
            // the new index. Example: with two entries, Add returns 2 and Count becomes 3.
            if (ATSPValidationData != null)
                return FTSPValidationDataList.Add(ATSPValidationData);
            return -1;
        }

        /// <summary>
        /// Inserts the &lt;TimeStampValidationData&gt; element to the list.
        /// </summary>
        /// <param name="Index"> Element index. </param>
        /// <param name="ATSPValidationData"> Element to insert. </param>
        public void Insert(int Index, TElXMLTimeStampValidationData ATSPValidationData) {
            // There is no null or range check here. A null is stored, and ArrayList.Insert throws
            // ArgumentOutOfRangeException when Index is below 0 or above Count, so Index equal to
            // Count appends.
            FTSPValidationDataList.Insert(Index, ATSPValidationData);
        }

        /// <summary>
        /// Removes the &lt;TimeStampValidationData&gt; element from the list.
        /// </summary>
        /// <param name="Index"> Index. </param>
        public void Delete(int Index) {
            // Same bounds rule as the indexer, which is stricter than Insert: Index equal to Count
            // throws here.
            if ((Index >= 0) && (Index < Count))
                FTSPValidationDataList.RemoveAt(Index);
            else throw new EElXMLAdESError(String.Format("Index out of bounds ({0}).", Index));
        }

        /// <summary>
        /// Clears the list.
        /// </summary>
        public void Clear() {
            // Only drops the references; FreeAndNil is not called on the entries.
            FTSPValidationDataList.Clear();
        }

        #region Properties

        /// <summary>
        /// Returns the number of elements in the list.
        /// </summary>
        public int Count { get { return GetCount(); } }

        /// <summary>
        /// Provides access to the &lt;TimeStampValidationData&gt; elements in the list by its index.
        /// </summary>
        /// <param name="Index"> Element index. </param>
        /// <returns> The element at the index. </returns>
        [System.Runtime.CompilerServices.IndexerName("TimeStampValidationData")]
        public TElXMLTimeStampValidationData this[int Index] { get { return GetTimeStampValidationData(Index); } }

        #endregion
    }

    /// <summary>
    /// This component represents the &lt;SignedDataObjectProperties&gt; XAdES element.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [ComVisible(true)]
    public partial class TElXMLSignedDataObjectProperties : TElXMLAdESElement {
        #region Fields

        /// <summary>
        /// This list and the next are created in the constructor and only cleared afterwards, so
        /// they are never null.
        /// </summary>
        protected TElXMLCommitmentTypeIndicationList FCommitmentTypeIndications;
        protected TElXMLDataObjectFormatList FDataObjectFormats;
        /// <summary>
        /// This list and the next have a concrete type chosen by the constructor's version, and
        /// both are null for versions outside 1 to 4.
        /// </summary>
        protected TElXMLCustomTimestampList FAllDataObjectsTimestamps;
        protected TElXMLCustomTimestampList FIndividualDataObjectsTimestamps;
        protected string FID;

        #endregion

        protected void SetID(string Value) {
            FID = Value;
        }

        #region Constructor

        public TElXMLSignedDataObjectProperties(short AVersion, string AName, bool SupportedV141)
            : base(AVersion, AName, SupportedV141) {
            FCommitmentTypeIndications = new TElXMLCommitmentTypeIndicationList();
            FDataObjectFormats = new TElXMLDataObjectFormatList();
            // Picks the timestamp list class per version: 1 uses TElXMLTimestampList, 2 the v1_2_2
            // list, and 3 or 4 the generic list. Any other value, for example 0 or 5, leaves both
            // timestamp fields null. Clear, IsEmpty and SaveToXML check for that, and LoadFromXML
            // passes the null on to LoadTimestamp.
            switch (AVersion) {
                case 1:
                    FAllDataObjectsTimestamps = new TElXMLTimestampList();
                    FIndividualDataObjectsTimestamps = new TElXMLTimestampList();
                    break;
                case 2:
                    FAllDataObjectsTimestamps = new TElXMLTimestampList_v1_2_2();
                    FIndividualDataObjectsTimestamps = new TElXMLTimestampList_v1_2_2();
                    break;
                case 3:
                case 4:
                    FAllDataObjectsTimestamps = new TElXMLGenericTimestampList();
                    FIndividualDataObjectsTimestamps = new TElXMLGenericTimestampList();
                    break;
                default:
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Clears the component contents.
        /// </summary>
        public override void Clear() {
            // The lists are emptied rather than replaced, so references obtained from the list
            // properties stay valid after Clear.
            base.Clear();

            FID = "";
            FCommitmentTypeIndications.Clear();
            FDataObjectFormats.Clear();
            if (FAllDataObjectsTimestamps != null) {
                FAllDataObjectsTimestamps.Clear();
            }
            if (FIndividualDataObjectsTimestamps != null) {
                FIndividualDataObjectsTimestamps.Clear();
            }
        }

        /// <summary>
        /// Checks whether the component contents is empty.
        /// </summary>
        /// <returns> True if the component does not contain any XAdES data. </returns>
        public override bool IsEmpty() {
            // A null timestamp list counts as empty. Example: a version 5 object with no Id, no
            // formats and no commitments reports true.
            return (FCommitmentTypeIndications.Count == 0) && (string.IsNullOrEmpty(FID)) && (FDataObjectFormats.Count == 0)
            && (FAllDataObjectsTimestamps != null ? FAllDataObjectsTimestamps.Count == 0 : true)
            && (FIndividualDataObjectsTimestamps != null ? FIndividualDataObjectsTimestamps.Count == 0 : true);
        }

        /// <summary>
        /// Loads the component from an XML element.
        /// </summary>
        /// <param name="Element"> XML element from which the component should be loaded. </param>
        public override void LoadFromXML(TElXMLDOMElement Element) {
            string lcn;

            // Clear runs first, so an exception later in this method leaves the object cleared or
            // partly loaded.
            Clear();

            if (Element == null)
                throw new EElXMLAdESError("No XML element available.");

            if (((Element is TElXMLDOMElement) && ((SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(this.FName)))) || (Element.NamespaceURI != this.FNamespaceURI))
                throw new EElXMLAdESError("Invalid XML element.");

            this.FXMLElement = Element;
            // Version 1 ignores any Id attribute on the element.
            if (FVersion == 1)
                FID = "";
            else
                FID = Element["Id"];

            // Walks direct children in document order and inspects only element nodes (type 1), so
            // text and comment nodes between them are skipped.
            TElXMLDOMNode Node = Element.FirstChild;
            while (Node != null) {
                if (Node.NodeType == 1) {
                    // Names are matched in lower case with no namespace check. Any element child
                    // whose name is not one of the four known names stops the load with an Invalid
                    // XML element error.
                    lcn = SBUtils.__Global.LowerCase(Node.LocalName);
                    if (lcn == "commitmenttypeindication") {
                        // Each child is loaded into a fresh object before it is added, so a child
                        // that fails to load never enters the list.
                        TElXMLCommitmentTypeIndication commitmentTypeIndication = new TElXMLCommitmentTypeIndication(FVersion);
                        try {
                            commitmentTypeIndication.LoadFromXML(Node as TElXMLDOMElement);

                            FCommitmentTypeIndications.Add(commitmentTypeIndication);
                        }
                        catch {
                            // On failure the new child is freed and the exception is rethrown.
                            // Children loaded before it stay in the lists, so the object ends up
                            // partly filled.
                            object freed = commitmentTypeIndication;
                            SBUtils.__Global.FreeAndNil(ref freed);
                            commitmentTypeIndication = freed as TElXMLCommitmentTypeIndication;
                            throw;
                        }
                    }
                    else
                        if (lcn == "dataobjectformat") {
                            TElXMLDataObjectFormat dataObjectFormat = new TElXMLDataObjectFormat(FVersion);
                            try {
                                dataObjectFormat.LoadFromXML(Node as TElXMLDOMElement);

                                FDataObjectFormats.Add(dataObjectFormat);
                            }
                            catch {
                                object freed = dataObjectFormat;
                                SBUtils.__Global.FreeAndNil(ref freed);
                                dataObjectFormat = freed as TElXMLDataObjectFormat;
                                throw;
                            }
                        }
                        else
                            if (lcn == "alldataobjectstimestamp") {
                                // The list, the version and the element name are passed to
                                // __Global.LoadTimestamp, which does the loading into whatever
                                // list this version created.
                                __Global.LoadTimestamp(FAllDataObjectsTimestamps, Node as TElXMLDOMElement, FVersion, "AllDataObjectsTimeStamp");
                            }
                            else
                                if (lcn == "individualdataobjectstimestamp") {
                                    // Same as the all-objects case, with the individual list and
                                    // element name.
                                    __Global.LoadTimestamp(FIndividualDataObjectsTimestamps, Node as TElXMLDOMElement, FVersion, "IndividualDataObjectsTimeStamp");
                                }
                                else
                                    throw new EElXMLAdESError("Invalid XML element.");
                }
                Node = Node.NextSibling;
            }
        }

        /// <summary>
        /// Saves the component to an XML element.
        /// </summary>
        /// <param name="Document"> XML document which will own the new element. </param>
        /// <param name="Formatter"> Custom XML formatter allowing &lt;ES-C&gt; XAdES element formatting. </param>
        /// <returns> The created element. </returns>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
            if (Document == null)
                throw new EElXMLAdESError("No XML document available.");

            TElXMLDOMElement Element = Document.CreateElementNS(this.FNamespaceURI, this.FName);

            // Unlike TElXMLTimeStampValidationData, the new element is stored in FXMLElement,
            // replacing any element kept by an earlier load.
            FXMLElement = Element;
            if (!string.IsNullOrEmpty(FID))
                Element["Id"] = FID;
            int i;
            // Children are written in a fixed order: data object formats, commitment type
            // indications, all-objects time stamps, then individual time stamps, whatever order
            // they were read in.
            for (i = 0; i < FDataObjectFormats.Count; i++) {
                if (Formatter != null)
                    Formatter.AppendElement(Element, FDataObjectFormats[i], Document);
                else {
                    TElXMLDOMElement E = FDataObjectFormats[i].SaveToXML(Document);
                    Element.AppendChild(E);
                }
            }
            for (i = 0; i < FCommitmentTypeIndications.Count; i++) {
                if (Formatter != null)
                    Formatter.AppendElement(Element, FCommitmentTypeIndications[i], Document);
                else {
                    TElXMLDOMElement E = FCommitmentTypeIndications[i].SaveToXML(Document);
                    Element.AppendChild(E);
                }
            }
            if (FAllDataObjectsTimestamps != null) {
                for (i = 0; i < FAllDataObjectsTimestamps.Count; i++) {
                    // Each entry's FName is overwritten before saving, so an entry added under any
                    // name is written as AllDataObjectsTimeStamp and keeps that name afterwards.
                    FAllDataObjectsTimestamps[i].FName = "AllDataObjectsTimeStamp";
                    if (Formatter != null)
                        Formatter.AppendElement(Element, FAllDataObjectsTimestamps[i], Document);
                    else {
                        TElXMLDOMElement childElement = FAllDataObjectsTimestamps[i].SaveToXML(Document);
                        Element.AppendChild(childElement);
                    }
                }
            }
            if (FIndividualDataObjectsTimestamps != null) {
                for (i = 0; i < FIndividualDataObjectsTimestamps.Count; i++) {
                    // Same permanent renaming for the individual time stamps.
                    FIndividualDataObjectsTimestamps[i].FName = "IndividualDataObjectsTimeStamp";
                    if (Formatter != null)
                        Formatter.AppendElement(Element, FIndividualDataObjectsTimestamps[i], Document);
                    else {
                        TElXMLDOMElement childElement = FIndividualDataObjectsTimestamps[i].SaveToXML(Document);
                        Element.AppendChild(childElement);
                    }
                }
            }

            return Element;
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass() {
            return TElXMLSignedDataObjectProperties.MetaClass.instance;
        }

        #region Properties

        /// <summary>
        /// Provides access to the list of &lt;DataObjectFormat&gt; element.
        /// </summary>
        public TElXMLDataObjectFormatList DataObjectFormats { get { return FDataObjectFormats; } }

        /// <summary>
        /// Provides access to the list of &lt;CommitmentTypeIndication&gt; elements.
        /// </summary>
        public TElXMLCommitmentTypeIndicationList CommitmentTypeIndications { get { return FCommitmentTypeIndications; } }

        /// <summary>
        /// Provides access to the &lt;AllDataObjectsTimestamp&gt; list.
        /// </summary>
        public TElXMLCustomTimestampList AllDataObjectsTimestamps { get { return FAllDataObjectsTimestamps; } }

        /// <summary>
        /// Null for versions outside 1 to 4, like AllDataObjectsTimestamps.
        /// </summary>
        public TElXMLCustomTimestampList IndividualDataObjectsTimestamps { get { return FIndividualDataObjectsTimestamps; } }

        /// <summary>
        /// Holds the "Id" attribute of the &lt;SignedDataObjectProperties&gt; XML element.
        /// "Id" attribute is defined in V1.2.2.
        /// </summary>
        public string ID { get { return FID; } set { SetID(value); } }

        #endregion

        #region MetaClass Nested Class

        /// <summary>
        /// Factory and type descriptor built the same way as
        /// TElXMLTimeStampValidationData.MetaClass.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public new class MetaClass : TElXMLAdESElement.MetaClass {
            protected internal MetaClass() { }

            static public TElXMLSignedDataObjectProperties.MetaClass Instance {
                get { return instance; }
            }

            /// <summary>
            /// Single shared instance returned by Instance and GetMetaClass.
            /// </summary>
            internal static readonly new TElXMLSignedDataObjectProperties.MetaClass instance = new TElXMLSignedDataObjectProperties.MetaClass();

            public override Type ActualType { get { return typeof(TElXMLSignedDataObjectProperties); } }

            public override object @new(short AVersion, string AName, bool SupportedV141) {
                return new TElXMLSignedDataObjectProperties(AVersion, AName, SupportedV141);
            }

            new public object @new(short AVersion, string AName) {
                return new TElXMLSignedDataObjectProperties(AVersion, AName);
            }

            new public object @new(short AVersion) {
                return new TElXMLSignedDataObjectProperties(AVersion);
            }
        }

        #endregion
    }

    /// <summary>
    /// This component represents the &lt;UnsignedDataObjectProperty&gt; XAdES element.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [ComVisible(true)]
    public partial class TElXMLUnsignedDataObjectProperty : TElXMLAnyType {
        /// <summary>
        /// Adds no fields and overrides only GetMetaClass, so loading, saving, clearing and
        /// emptiness checks are those of TElXMLAnyType.
        /// </summary>
        public TElXMLUnsignedDataObjectProperty(short AVersion, string AName, bool SupportedV141)
            : base(AVersion, AName, SupportedV141) {
        }

        public override TElXMLAdESElement.MetaClass GetMetaClass() {
            return TElXMLUnsignedDataObjectProperty.MetaClass.instance;
        }

        #region MetaClass Nested Class

        /// <summary>
        /// Derives from the TElXMLAnyType metaclass so that its factory produces this subtype.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public new class MetaClass : TElXMLAnyType.MetaClass {
            protected internal MetaClass() { }

            static public TElXMLUnsignedDataObjectProperty.MetaClass Instance {
                get { return instance; }
            }

            internal static readonly new TElXMLUnsignedDataObjectProperty.MetaClass instance = new TElXMLUnsignedDataObjectProperty.MetaClass();

            public override Type ActualType { get { return typeof(TElXMLUnsignedDataObjectProperty); } }

            public override object @new(short AVersion, string AName, bool SupportedV141) {
                return new TElXMLUnsignedDataObjectProperty(AVersion, AName, SupportedV141);
            }

            new public object @new(short AVersion, string AName) {
                return new TElXMLUnsignedDataObjectProperty(AVersion, AName);
            }

            new public object @new(short AVersion) {
                return new TElXMLUnsignedDataObjectProperty(AVersion);
            }
        }

        #endregion
    }

    /// <summary>
    /// This component represents the &lt;SignedSignatureProperties&gt; XAdES element.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [ComVisible(true)]
    public partial class TElXMLSignedSignatureProperties : TElXMLAdESElement {
        #region Fields

        /// <summary>
        /// Created in the constructor and cleared, not freed, by Clear, so it is never null.
        /// </summary>
        protected TElXMLSignaturePolicyIdentifier FSignaturePolicyIdentifier;
        protected TElXMLCertIDList FSigningCertificate;
        /// <summary>
        /// SigningTime text as read or set. SignedTimeUTC converts to and from this string on each
        /// access rather than caching a DateTime.
        /// </summary>
        protected string FSignedTime;
        /// <summary>
        /// This field and the next are null until the first read of their properties and are passed
        /// to FreeAndNil by Clear.
        /// </summary>
        protected TElXMLSignerRole FSignerRole;
        protected TElXMLSignatureProductionPlace FSignatureProductionPlace;
        protected string FID;
        #endregion

        #region Properties access functions

        /// <summary>
        /// Lazy getter: builds the child with FVersion on first read, so the
        /// SignatureProductionPlace property never returns null.
        /// </summary>
        protected TElXMLSignatureProductionPlace GetSignatureProductionPlace() {
            if (FSignatureProductionPlace == null)
                FSignatureProductionPlace = new TElXMLSignatureProductionPlace((short)FVersion);

            return FSignatureProductionPlace;
        }

        /// <summary>
        /// Same lazy pattern for the signer role.
        /// </summary>
        protected TElXMLSignerRole GetSignerRole() {
            if (FSignerRole == null)
                FSignerRole = new TElXMLSignerRole((short)FVersion);

            return FSignerRole;
        }

        /// <summary>
        /// Parses FSignedTime on every read; the result for an empty or malformed string is
        /// whatever XMLStringToDateTime returns.
        /// </summary>
        protected DateTime GetSignedTimeUTC() {
            return SBXMLUtils.__Global.XMLStringToDateTime(FSignedTime);
        }

        /// <summary>
        /// Stores the formatted string, so setting and then reading goes through a format and parse
        /// round trip.
        /// </summary>
        protected void SetSignedTimeUTC(DateTime Value) {
            FSignedTime = SBXMLUtils.__Global.DateTimeToXMLString(Value);
        }

        protected void SetID(string Value) {
            FID = Value;
        }
        #endregion

        #region Constructor

        /// <summary>
        /// The policy identifier and certificate list are built up front; the role and production
        /// place are left to the lazy getters.
        /// </summary>
        public TElXMLSignedSignatureProperties(short AVersion, string AName, bool SupportedV141)
            : base(AVersion, AName, SupportedV141) {
            FSignaturePolicyIdentifier = new TElXMLSignaturePolicyIdentifier(AVersion);
            FSigningCertificate = new TElXMLCertIDList();
            FSignedTime = "";
            FID = "";
        }

        #endregion

        /// <summary>
        /// Clears the component contents.
        /// </summary>
        public override void Clear() {
            base.Clear();
            // Long-lived children are cleared in place, while the two lazy children go through
            // FreeAndNil and their fields are reassigned from the by-ref result.
            FSignaturePolicyIdentifier.Clear();
            FSigningCertificate.Clear();
            FSignedTime = "";
            FID = "";

            object freed = FSignerRole;
            SBUtils.__Global.FreeAndNil(ref freed);
            FSignerRole = freed as TElXMLSignerRole;
            freed = FSignatureProductionPlace;
            SBUtils.__Global.FreeAndNil(ref freed);
            FSignatureProductionPlace = freed as TElXMLSignatureProductionPlace;
        }

        /// <summary>
        /// Checks whether the component contents is empty.
        /// </summary>
        /// <returns> True if the component does not contain any XAdES data. </returns>
        public override bool IsEmpty() {
            // True only when all six parts are empty; the two lazy children count as empty when
            // not yet created. The policy identifier and certificate list are queried directly
            // because they always exist.
            return FSignaturePolicyIdentifier.IsEmpty() && string.IsNullOrEmpty(FID)
                && (FSigningCertificate.Count == 0) && string.IsNullOrEmpty(FSignedTime)
                && ((FSignerRole != null) ? FSignerRole.IsEmpty() : true) &&
                ((FSignatureProductionPlace != null) ? FSignatureProductionPlace.IsEmpty() : true);
        }

        /// <summary>
        /// Loads the component from an XML element.
        /// </summary>
        /// <param name="Element"> XML element from which the component should be loaded. </param>
        public override void LoadFromXML(TElXMLDOMElement Element) {
            // Clear runs before validation, so a rejected element still wipes the previous
            // content.
            Clear();

            if (Element == null)
                throw new EElXMLAdESError("No XML element available.");

            if (((Element is TElXMLDOMElement) && ((SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(this.FName)))) || (Element.NamespaceURI != this.FNamespaceURI))
                throw new EElXMLAdESError("Invalid XML element.");

            this.FXMLElement = Element;
            // Version 1 ignores any Id attribute.
            if (FVersion == 1)
                FID = "";
            else
                FID = Element["Id"];

            // Children here are looked up in this element's own namespace, unlike
            // TElXMLTimeStampValidationData, which uses a fixed one.
            TElXMLDOMElement SigningTime = SBXMLSec.__Global.FindChildElementXAdES(Element, "SigningTime", FNamespaceURI);
            // The text is trimmed, so whitespace or line breaks around the value in the XML do not
            // reach SignedTime.
            if (SigningTime != null)
                FSignedTime = SBUtils.__Global.Trim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(SigningTime));

            TElXMLDOMElement SigningCertificate = SBXMLSec.__Global.FindChildElementXAdES(Element, "SigningCertificate", FNamespaceURI);
            if (SigningCertificate != null) {
                // Only element children named Cert, in any case, are loaded; other children of
                // SigningCertificate are skipped without error, unlike in
                // TElXMLSignedDataObjectProperties.
                TElXMLDOMNode Node = SigningCertificate.FirstChild;
                while (Node != null) {
                    if ((Node.NodeType == 1) && (SBUtils.__Global.LowerCase(Node.LocalName) == "cert")) {
                        TElXMLCertID certId = new TElXMLCertID(FVersion);
                        try {
                            certId.LoadFromXML(Node as TElXMLDOMElement);

                            FSigningCertificate.Add(certId);
                        }
                        catch {
                            // A Cert that fails to load is freed and the exception is rethrown;
                            // Cert entries read before it stay in the list.
                            object freed = certId;
                            SBUtils.__Global.FreeAndNil(ref freed);
                            certId = freed as TElXMLCertID;
                            throw;
                        }
                    }
                    Node = Node.NextSibling;
                }
            }

            TElXMLDOMElement SignaturePolicyIdentifier = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignaturePolicyIdentifier", FNamespaceURI);
            if (SignaturePolicyIdentifier != null) {
                // Without a SignaturePolicyIdentifier child, SignaturePolicyImplied is set to
                // false explicitly after Clear.
                FSignaturePolicyIdentifier.LoadFromXML(SignaturePolicyIdentifier);
            }
            else
                FSignaturePolicyIdentifier.SignaturePolicyImplied = false;

            TElXMLDOMElement SignatureProductionPlace = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignatureProductionPlace", FNamespaceURI);
            if (SignatureProductionPlace != null) {
                // Using the property creates the child on demand, so the production place object
                // exists after loading only if the element was present or the property had already
                // been read.
                this.SignatureProductionPlace.LoadFromXML(SignatureProductionPlace);
            }

            TElXMLDOMElement SignerRole = SBXMLSec.__Global.FindChildElementXAdES(Element, "SignerRole", FNamespaceURI);
            if (SignerRole != null) {
                // Same on-demand creation for the signer role.
                this.SignerRole.LoadFromXML(SignerRole);
            }
        }

        /// <summary>
        /// Saves the component to an XML element.
        /// </summary>
        /// <param name="Document"> XML document which will own the new element. </param>
        /// <param name="Formatter"> Custom XML formatter allowing &lt;ES-C&gt; XAdES element formatting. </param>
        /// <returns> The created element. </returns>
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter) {
            if (Document == null)
                throw new EElXMLAdESError("No XML document available.");

            TElXMLDOMElement Element = Document.CreateElementNS(this.FNamespaceURI, this.FName);
            // The new element replaces any element kept by an earlier load.
            FXMLElement = Element;

            if (!string.IsNullOrEmpty(FID))
                Element["Id"] = FID;
            // For version 1, SigningTime, SigningCertificate and SignaturePolicyIdentifier are
            // always written, even when empty; other versions write each only when it has content.
            // Example: version 3 with an empty SignedTime writes no SigningTime, while version 1
            // writes an empty SigningTime element.
            if (!string.IsNullOrEmpty(FSignedTime) || (FVersion == 1)) {
                TElXMLDOMElement SigningTime = Document.CreateElementNS(FNamespaceURI, "SigningTime");
                // With a formatter, AppendElementWithText adds the text and appends the child;
                // without one, the text is added to the element before it is appended.
                if (Formatter != null)
                    Formatter.AppendElementWithText(Element, SigningTime, FSignedTime, 0);
                else {
                    SBXMLUtils.__Global.AddTextToXMLElement(FSignedTime, SigningTime);
                    Element.AppendChild(SigningTime);
                }
            }
            if ((FSigningCertificate.Count > 0) || (FVersion == 1)) {
                TElXMLDOMElement SigningCertificate = Document.CreateElementNS(FNamespaceURI, "SigningCertificate");
                // Element is pushed on the formatter while the Cert entries are added into the
                // SigningCertificate container, and popped before the container itself is appended
                // to Element. Keep Push and Pop paired if this block changes.
                if (Formatter != null)
                    Formatter.Push(Element);
                for (int i = 0; i < FSigningCertificate.Count; i++) {
                    if (Formatter != null)
                        Formatter.AppendElement(SigningCertificate, FSigningCertificate[i], Document);
                    else {
                        TElXMLDOMElement E = FSigningCertificate[i].SaveToXML(Document);
                        SigningCertificate.AppendChild(E);
                    }
                }
                if (Formatter != null) {
                    Formatter.Pop();
                    Formatter.AppendElement(Element, SigningCertificate);
                }
                else
                    Element.AppendChild(SigningCertificate);
            }
            // The SignaturePolicyIdentifier property returns the same object as the field tested
            // here.
            if ((FSignaturePolicyIdentifier != null && !FSignaturePolicyIdentifier.IsEmpty()) || (FVersion == 1)) {
                if (Formatter != null)
                    Formatter.AppendElement(Element, SignaturePolicyIdentifier, Document);
                else {
                    TElXMLDOMElement E = SignaturePolicyIdentifier.SaveToXML(Document);
                    Element.AppendChild(E);
                }
            }
            // The production place and then the signer role come last, each written only when
            // created and non-empty.
            if (FSignatureProductionPlace != null && !FSignatureProductionPlace.IsEmpty()) {
                if (Formatter != null)
                    Formatter.AppendElement(Element, FSignatureProductionPlace, Document);
                else {
                    TElXMLDOMElement E = FSignatureProductionPlace.SaveToXML(Document);
                    Element.AppendChild(E);
                }
            }
            if (FSignerRole != null && !FSignerRole.IsEmpty()) {
                if (Formatter != null)
                    Formatter.AppendElement(Element, FSignerRole, Document);
                else {
                    TElXMLDOMElement E = FSignerRole.SaveToXML(Document);
                    Element.AppendChild(E);
                }
            }

            return Element;
        }

        /// <summary>
        /// Returns the shared MetaClass singleton for this type.
        /// </summary>
        public override TElXMLAdESElement.MetaClass GetMetaClass() {
            return TElXMLSignedSignatureProperties.MetaClass.instance;
        }

        #region Properties

        /// <summary>
        /// Provides access to the &lt;SigningTime&gt; element value.
        /// </summary>
        public string SignedTime { get { return FSignedTime; } set { FSignedTime = value; } }

        /// <summary>
        /// Provides access to the &lt;SigningTime&gt; element value as a DateTime object.
        /// </summary>
        public DateTime SignedTimeUTC { get { return GetSignedTimeUTC(); } set { SetSignedTimeUTC(value); } }

        /// <summary>
        /// Holds the list of the &lt;Cert&gt; elements in the &lt;SigningCertificate&gt; element.
        /// </summary>
        public TElXMLCertIDList SigningCertificate { get { return FSigningCertificate; } }

        /// <summary>
        /// Holds the &lt;SignaturePolicyIdentifier&gt; element.
        /// </summary>
        public TElXMLSignaturePolicyIdentifier SignaturePolicyIdentifier { get { return FSignaturePolicyIdentifier; } }

        /// <summary>
        /// Holds the &lt;SignatureProductionPlace&gt; element.
        /// </summary>
        public TElXMLSignatureProductionPlace SignatureProductionPlace {
            // Never returns null. The setter stores the given object as is, and if null is set,
            // the next read creates a fresh child.
            get {
                return GetSignatureProductionPlace();
            }

            set {
                FSignatureProductionPlace = value;
            }
        }

        /// <summary>
        /// Holds the &lt;SignerRole&gt; element.
        /// </summary>
        public TElXMLSignerRole SignerRole {
            // Same lazy read and plain set as SignatureProductionPlace.
            get {
                return GetSignerRole();
            }

            set {
                FSignerRole = value;
            }
        }

        /// <summary>
        /// Holds the "Id" attribute of the &lt;SignedSignatureProperties&gt; XML element.
        /// "Id" attribute is defined in V1.2.2.
        /// </summary>
        public string ID { get { return FID; } set { SetID(value); } }

        #endregion

        #region MetaClass Nested Class

        /// <summary>
        /// Factory and type descriptor built the same way as the other metaclasses in this file.
        /// </summary>
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        public new class MetaClass : TElXMLAdESElement.MetaClass {
            protected internal MetaClass() { }

            static public TElXMLSignedSignatureProperties.MetaClass Instance {
                get { return instance; }
            }

            /// <summary>
            /// Single shared instance returned by Instance and GetMetaClass.
            /// </summary>
            internal static readonly new TElXMLSignedSignatureProperties.MetaClass instance = new TElXMLSignedSignatureProperties.MetaClass();

            public override Type ActualType { get { return typeof(TElXMLSignedSignatureProperties); } }

            public override object @new(short AVersion, string AName, bool SupportedV141) {
                return new TElXMLSignedSignatureProperties(AVersion, AName, SupportedV141);
            }

            new public object @new(short AVersion, string AName) {
                return new TElXMLSignedSignatureProperties(AVersion, AName);
            }

            new public object @new(short AVersion) {
                return new TElXMLSignedSignatureProperties(AVersion);
            }
        }

        #endregion
    }
}
