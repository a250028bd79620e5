/*
 * Provides the XAdES helpers and element classes for reading and writing XML signature properties.
 * Static helpers map version codes to namespace and reference-type URIs and back, turn form and
 * version codes into display names, load one timestamp element into a version-specific timestamp
 * object, and take apart a time-stamp message imprint. TElXMLAdESElement fixes an element's name,
 * version and namespace URI at construction, and each subclass exposes a MetaClass singleton that
 * creates instances of that subclass. TElXMLAnyType keeps a deep clone of an arbitrary element,
 * and TElXMLAnyTypeList holds a list of them. TElXMLObjectIdentifier reads and writes the
 * Identifier, Description and DocumentationReferences children. Both element classes' LoadFromXML
 * clear the object first and then reject any element whose namespace differs from the one chosen
 * for their version.
 */
using System;
using System.Linq;

using System.Collections;

namespace SBXMLAdES
{
    /// <summary>
    /// Holds the module-level constants and static helpers; Unit below derives from it and adds
    /// nothing.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class __Global
    {
        /// <summary>
        /// Form codes run from 1 to 8 in the order of the XAdES forms, and XAdESFormToString maps
        /// each one back to its name.
        /// </summary>
        public const short XAdES = 1;

        public const short XAdES_BES = 2;

        public const short XAdES_EPES = 3;

        public const short XAdES_T = 4;

        public const short XAdES_C = 5;

        public const short XAdES_X = 6;

        public const short XAdES_X_L = 7;

        public const short XAdES_A = 8;

        /// <summary>
        /// Version codes reuse the values 1 to 4 of the form codes, so a short alone does not say
        /// which kind it is: 1 is both XAdES and XAdES_v1_1_1.
        /// </summary>
        public const short XAdES_v1_1_1 = 1;

        public const short XAdES_v1_2_2 = 2;

        public const short XAdES_v1_3_2 = 3;

        public const short XAdES_v1_4_1 = 4;

        /// <summary>
        /// Qualifier codes for TElXMLObjectIdentifier.IdentifierQualifier. xqtNone means no
        /// Qualifier attribute is read or written.
        /// </summary>
        public const short xqtNone = 1;

        public const short xqtOIDAsURN = 2;

        public const short xqtOIDAsURI = 3;

        /// <summary>
        /// ASN.1 encoding method codes. The matching encoding URIs follow below.
        /// </summary>
        public const short xemDER = 1;

        public const short xemCER = 2;

        public const short xemBER = 3;

        public const short xemPER = 4;

        public const short xemXER = 5;

        public const short xrtByName = 1;

        public const short xrtByKey = 2;

        /// <summary>
        /// All encoding URIs sit under the v1.2.2 namespace, whichever XAdES version is in use.
        /// </summary>
        public const string xmlPKIDataEncodingDER = "http://uri.etsi.org/01903/v1.2.2#DER";

        public const string xmlPKIDataEncodingBER = "http://uri.etsi.org/01903/v1.2.2#BER";

        public const string xmlPKIDataEncodingCER = "http://uri.etsi.org/01903/v1.2.2#CER";

        public const string xmlPKIDataEncodingPER = "http://uri.etsi.org/01903/v1.2.2#PER";

        public const string xmlPKIDataEncodingXER = "http://uri.etsi.org/01903/v1.2.2#XER";

        /// <summary>
        /// Commitment type URIs, also fixed to the v1.2.2 namespace.
        /// </summary>
        public const string xmlCTIProofOfOrigin = "http://uri.etsi.org/01903/v1.2.2#ProofOfOrigin";

        public const string xmlCTIProofOfReceipt = "http://uri.etsi.org/01903/v1.2.2#ProofOfReceipt";

        public const string xmlCTIProofOfDelivery = "http://uri.etsi.org/01903/v1.2.2#ProofOfDelivery";

        public const string xmlCTIProofOfSender = "http://uri.etsi.org/01903/v1.2.2#ProofOfSender";

        public const string xmlCTIProofOfApproval = "http://uri.etsi.org/01903/v1.2.2#ProofOfApproval";

        public const string xmlCTIProofOfCreation = "http://uri.etsi.org/01903/v1.2.2#ProofOfCreation";

        /// <summary>
        /// Error message texts. Only the unsupported-form message is public; the others are
        /// internal.
        /// </summary>
        public const string sUnsupportedXAdESForm = "XAdES form not supported by this XAdES version.";

        internal const string sInvalidTypeCast = "Invalid type cast";

        internal const string sUnsupportedProperty = "Property not supported in specified XAdES version.";

        internal const string sUnsupportedXAdESVersion = "XAdES version not supported.";

        internal const string sUnsupportedQualifierType = "Qualifier type not supported.";

        internal const string sUnsupportedEncodingMethod = "ASN.1 data encoding method not supported.";

        internal const string sIncludeNoContext = "Include require context.";

        internal const string sIncludeBadContext = "Include has a wrong context.";

        internal const string sNoTSPClientAvailable = "No TSP Client available.";
        public static short GetXAdESVersion(string NamespaceURI)
        {
            short a;
            if (NamespaceURI == "http://uri.etsi.org/01903/v1.1.1#")
            {
                a = XAdES_v1_1_1;
            }
            else if (NamespaceURI == "http://uri.etsi.org/01903/v1.2.2#")
            {
                a = XAdES_v1_2_2;
            }
            else if (NamespaceURI == "http://uri.etsi.org/01903/v1.3.2#")
            {
                a = XAdES_v1_3_2;
            }
            else if (NamespaceURI == "http://uri.etsi.org/01903/v1.4.1#")
            {
                a = XAdES_v1_4_1;
            }
            else
            {
                a = XAdES_v1_1_1;
            }
            return a;
        }
        /// <summary>
        /// Same as the two-argument overload with SupportedV141 set to true, so v1.4.1 gets its own
        /// namespace.
        /// </summary>
        public static string GetXAdESNamespaceURI(short Version)
        {
            return GetXAdESNamespaceURI(Version, true);
        }
        /// <summary>
        /// Inverse of GetXAdESVersion. When SupportedV141 is false, version 4 is written in the
        /// 1.3.2 namespace. Any unknown code maps to the 1.1.1 namespace. Element constructors call
        /// this once to fix FNamespaceURI.
        /// </summary>
        public static string GetXAdESNamespaceURI(short Version, bool SupportedV141)
        {
            string a;
            switch (Version)
            {
                case XAdES_v1_1_1:
                    a = "http://uri.etsi.org/01903/v1.1.1#";
                    break;
                case XAdES_v1_2_2:
                    a = "http://uri.etsi.org/01903/v1.2.2#";
                    break;
                case XAdES_v1_3_2:
                    a = "http://uri.etsi.org/01903/v1.3.2#";
                    break;
                case XAdES_v1_4_1:
                    {
                        if (SupportedV141 == true)
                        {
                            a = "http://uri.etsi.org/01903/v1.4.1#";
                        }
                        else
                        {
                            a = "http://uri.etsi.org/01903/v1.3.2#";
                        }
                        break;
                    }
                default:
                    a = "http://uri.etsi.org/01903/v1.1.1#";
                    break;
            }
            return a;
        }
        /// <summary>
        /// Returns the Type URI for a reference to SignedProperties. Versions 1.3.2 and 1.4.1 share
        /// the unversioned form, while unknown codes fall back to the 1.1.1 URI.
        /// </summary>
        public static string GetXAdESReferenceType(short Version)
        {
            string a;
            switch (Version)
            {
                case XAdES_v1_1_1:
                    a = "http://uri.etsi.org/01903/v1.1.1#SignedProperties";
                    break;
                case XAdES_v1_2_2:
                    a = "http://uri.etsi.org/01903/v1.2.2#SignedProperties";
                    break;
                case XAdES_v1_3_2:
                    a = "http://uri.etsi.org/01903#SignedProperties";
                    break;
                case XAdES_v1_4_1:
                    a = "http://uri.etsi.org/01903#SignedProperties";
                    break;
                default:
                    a = "http://uri.etsi.org/01903/v1.1.1#SignedProperties";
                    break;
            }
            return a;
        }
        /// <summary>
        /// Returns "Unknown" for any code outside 1 to 4, rather than throwing.
        /// </summary>
        public static string XAdESVersionToString(short XAdESVersion)
        {
            string a;
            if (XAdESVersion == XAdES_v1_1_1)
            {
                a = "1.1.1";
            }
            else if (XAdESVersion == XAdES_v1_2_2)
            {
                a = "1.2.2";
            }
            else if (XAdESVersion == XAdES_v1_3_2)
            {
                a = "1.3.2";
            }
            else if (XAdESVersion == XAdES_v1_4_1)
            {
                a = "1.4.1";
            }
            else
            {
                a = "Unknown";
            }
            return a;
        }
        /// <summary>
        /// Returns "Unknown" for any code outside 1 to 8.
        /// </summary>
        public static string XAdESFormToString(short XAdESForm)
        {
            string a;
            if (XAdESForm == XAdES)
            {
                a = "XAdES";
            }
            else if (XAdESForm == XAdES_BES)
            {
                a = "XAdES-BES";
            }
            else if (XAdESForm == XAdES_EPES)
            {
                a = "XAdES-EPES";
            }
            else if (XAdESForm == XAdES_T)
            {
                a = "XAdES-T";
            }
            else if (XAdESForm == XAdES_C)
            {
                a = "XAdES-C";
            }
            else if (XAdESForm == XAdES_X)
            {
                a = "XAdES-X";
            }
            else if (XAdESForm == XAdES_X_L)
            {
                a = "XAdES-X-L";
            }
            else if (XAdESForm == XAdES_A)
            {
                a = "XAdES-A";
            }
            else
            {
                a = "Unknown";
            }
            return a;
        }
        public __Global()
        {
        }
        /// <summary>
        /// Creates the timestamp class that matches Version, fills it from Element and appends it
        /// to TimestampList. If LoadFromXML or Add throws, the new object is freed and the
        /// exception is rethrown, so the list only ever receives timestamps that loaded completely.
        /// An unsupported version throws before anything is created.
        /// </summary>
        internal static void LoadTimestamp(TElXMLCustomTimestampList TimestampList, SBXMLCore.TElXMLDOMElement Element, short Version, string Name)
        {
            TElXMLTimestamp TimestampV1;
            TElXMLTimestamp_v1_2_2 Timestamp_v1_2_2;
            TElXMLGenericTimestamp Timestamp;

            object o;

            switch (Version)
            {
                case XAdES_v1_1_1:
                    TimestampV1 = new TElXMLTimestamp(Version, Name);

                    try
                    {
                        TimestampV1.LoadFromXML(Element);
                        TimestampList.Add(TimestampV1);
                    }
                    catch
                    {
                        // FreeAndNil takes an object by ref, so the typed variable is routed
                        // through o and read back.
                        o = TimestampV1;
                        SBUtils.__Global.FreeAndNil(ref o);
                        TimestampV1 = o as TElXMLTimestamp;

                        throw;
                    }
                    break;
                case XAdES_v1_2_2:
                    Timestamp_v1_2_2 = new TElXMLTimestamp_v1_2_2(Version, Name);

                    try
                    {
                        Timestamp_v1_2_2.LoadFromXML(Element);
                        TimestampList.Add(Timestamp_v1_2_2);
                    }
                    catch
                    {
                        o = Timestamp_v1_2_2;
                        SBUtils.__Global.FreeAndNil(ref o);
                        Timestamp_v1_2_2 = o as TElXMLTimestamp_v1_2_2;

                        throw;
                    }
                    break;
                case XAdES_v1_3_2:
                case XAdES_v1_4_1:
                    // The third constructor argument is true only for an ArchiveTimeStamp whose
                    // element is itself in the 1.4.1 namespace. The test uses the element's
                    // namespace, not Version, so a caller passing XAdES_v1_3_2 with a 1.4.1
                    // element also gets true.
                    if (Name == "ArchiveTimeStamp" && Element.NamespaceURI == "http://uri.etsi.org/01903/v1.4.1#")
                    { 
                        Timestamp = new TElXMLGenericTimestamp(Version, Name, true);
                    }
                    else 
                    { 
                        Timestamp = new TElXMLGenericTimestamp(Version, Name, false);
                    }
                    try
                    {
                        Timestamp.LoadFromXML(Element);
                        TimestampList.Add(Timestamp);
                    }
                    catch
                    {
                        o = Timestamp;
                        SBUtils.__Global.FreeAndNil(ref o);
                        Timestamp = o as TElXMLGenericTimestamp;

                        throw;
                    }
                    break;
                default:
                    // Reached for any version code other than 1 to 4.
                    throw new SBXMLDefs.EElXMLAdESError(sUnsupportedXAdESVersion);
            }
        }
        /// <summary>
        /// Parses Info.MessageImprint as ASN.1. It expects exactly one top-level tag 48 (SEQUENCE)
        /// holding exactly two fields: an AlgorithmIdentifier SEQUENCE followed by a tag 4 (OCTET
        /// STRING). On a match it returns the hash algorithm code for the OID and sets DigestData
        /// to the octet string content. On any mismatch, or if the algorithm identifier fails to
        /// parse, it returns 0 and leaves DigestData as passed in.
        /// </summary>
        internal static int ParseTimestampMessageImprint(SBTSPClient.TElClientTSPInfo Info, ref byte[] DigestData)
        {
            int Result;
            SBASN1Tree.TElASN1ConstrainedTag Lst;
            byte[] Buf;
            SBASN1Tree.TElASN1ConstrainedTag AlgoTag;
            byte[] OID = default(byte[]), Attributes = default(byte[]);

            // Zero is the result for every failure path, because Result is only reassigned on full
            // success.
            Result = 0;

            Lst = new SBASN1Tree.TElASN1ConstrainedTag();
            try
            {
                Buf = Info.MessageImprint;

                if (Lst.LoadFromBuffer(Buf))
                {
                    // A buffer that parses but holds more than one top-level field, or a
                    // non-SEQUENCE, is treated as not matching.
                    if (Lst.Count == 1 && Lst.GetField(0).CheckType(48, true))
                    {
                        AlgoTag = Lst.GetField(0) as SBASN1Tree.TElASN1ConstrainedTag;

                        if (AlgoTag.Count == 2 && AlgoTag.GetField(0).CheckType(48, true) && AlgoTag.GetField(1).CheckType(4, false))
                        {
                            // A return value of 0 from ProcessAlgorithmIdentifier means OID was
                            // filled in. Only then are the algorithm and the digest taken.
                            int _tmp_0 = SBPKCS7.__Global.ProcessAlgorithmIdentifier(AlgoTag.GetField(0), ref OID, ref Attributes, false);
                            if (_tmp_0 == 0)
                            {
                                Result = SBUtils.__Global.GetHashAlgorithmByOID(OID);

                                DigestData = (AlgoTag.GetField(1) as SBASN1Tree.TElASN1SimpleTag).Content;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Runs on both success and exception, so the parsed tree is always freed before
                // returning or propagating.
                object _o_Lst = Lst;
                SBUtils.__Global.FreeAndNil(ref _o_Lst);
                Lst = _o_Lst as SBASN1Tree.TElASN1ConstrainedTag;
            }

            return Result;
        }
    }
    /// <summary>
    /// Exposes the same constants and helpers as __Global under another name.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Unit : __Global
    {
    }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract partial class TElXMLAdESElement : SBXMLCore.TElXMLCustomElement
    {
        /// <summary>
        /// Local element name that LoadFromXML matches case-insensitively and SaveToXML writes.
        /// </summary>
        protected internal string FName;

        /// <summary>
        /// Set once in the constructor from FVersion and never changed afterwards, not even by
        /// Assign.
        /// </summary>
        protected internal string FNamespaceURI;

        protected internal short FVersion;
        /// <summary>
        /// Each subclass defines what counts as empty: TElXMLAnyType checks for no value, and
        /// TElXMLObjectIdentifier checks for no identifier, description or references.
        /// </summary>
        public abstract bool IsEmpty();

        public TElXMLAdESElement(short AVersion, string AName, bool SupportedV141)
        {
            FVersion = AVersion;
            FName = AName;
            FNamespaceURI = __Global.GetXAdESNamespaceURI(FVersion, SupportedV141);
        }
        /// <summary>
        /// Copies only the name. The target keeps its own version and namespace, so assigning a
        /// 1.3.2 element to a 1.1.1 one makes it save and load in the 1.1.1 namespace.
        /// </summary>
        public virtual void Assign(TElXMLAdESElement Source)
        {
            FName = Source.FName;
        }
        public virtual TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLAdESElement.MetaClass.instance;
        }
        public short XAdESVersion
        {
            get
            {
                return FVersion;
            }
        }
        /// <summary>
        /// Acts as a class-reference object. The base version reports TElXMLAdESElement and refuses
        /// to create instances because the class is abstract.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class MetaClass
        {
            protected internal MetaClass()
            {
            }

            public static TElXMLAdESElement.MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            /// <summary>
            /// Single shared instance, returned through Instance and through GetMetaClass.
            /// </summary>
            internal static readonly TElXMLAdESElement.MetaClass instance = new TElXMLAdESElement.MetaClass();
            public virtual Type ActualType
            {
                get
                {
                    return typeof(TElXMLAdESElement);
                }
            }
            /// <summary>
            /// Only this three-argument factory is virtual; the subclasses override it to build
            /// their own type.
            /// </summary>
            public virtual object @new(short AVersion, string AName, bool SupportedV141)
            {
                throw new Exception("Abstract Class");
            }
            /// <summary>
            /// This overload and the one-argument one are not virtual, and subclasses hide them
            /// with new. A call through a TElXMLAdESElement.MetaClass reference therefore always
            /// lands here and throws.
            /// </summary>
            public object @new(short AVersion, string AName)
            {
                throw new Exception("Abstract Class");
            }
            public object @new(short AVersion)
            {
                throw new Exception("Abstract Class");
            }
        }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TElXMLAnyType : TElXMLAdESElement
    {
        /// <summary>
        /// Deep clone of the loaded or assigned element. This object owns it, and Clear, Assign and
        /// SetValue free it before replacing it.
        /// </summary>
        protected SBXMLCore.TElXMLDOMNode FValue;

        /// <summary>
        /// Frees the current node and then stores Value itself, without cloning. The passed node
        /// then belongs to this element and is freed by the next Clear, Assign or SetValue.
        /// </summary>
        protected void SetValue(SBXMLCore.TElXMLDOMNode Value)
        {
            object _o_FValue = FValue;
            SBUtils.__Global.FreeAndNil(ref _o_FValue);
            FValue = _o_FValue as SBXMLCore.TElXMLDOMNode;

            FValue = Value;
        }
        /// <summary>
        /// Rejects any source that is not a TElXMLAnyType. It copies the name through the base
        /// class, frees the current value and deep-clones the source's value, so the two objects
        /// never share a node. A null source value leaves FValue null.
        /// </summary>
        public override void Assign(TElXMLAdESElement Source)
        {
            if (!(Source is TElXMLAnyType))
            {
                throw new SBXMLDefs.EElXMLAdESError(__Global.sInvalidTypeCast);
            }

            base.Assign(Source);

            object _o_FValue = FValue;
            SBUtils.__Global.FreeAndNil(ref _o_FValue);
            FValue = _o_FValue as SBXMLCore.TElXMLDOMNode;

            SBXMLCore.TElXMLDOMNode SourceValue = (Source as TElXMLAnyType).FValue;
            FValue = SourceValue != null ? SourceValue.CloneNode(true) : null;
        }
        /// <summary>
        /// Frees the held value, so IsEmpty becomes true afterwards.
        /// </summary>
        public override void Clear()
        {
            base.Clear();

            object _o_FValue = FValue;
            SBUtils.__Global.FreeAndNil(ref _o_FValue);
            FValue = _o_FValue as SBXMLCore.TElXMLDOMNode;
        }
        public override bool IsEmpty()
        {
            return (FValue == null);
        }
        /// <summary>
        /// Clears first, so a rejected element leaves the object empty. The local name must match
        /// FName ignoring case, and the namespace must equal FNamespaceURI exactly. The whole
        /// element is cloned, wrapper included.
        /// </summary>
        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            Clear();

            if (Element == null)
            {
                throw new SBXMLDefs.EElXMLAdESError("No XML element available.");
            }
            if ((!(Element is SBXMLCore.TElXMLDOMElement)) || (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) || (Element.NamespaceURI != FNamespaceURI))
            {
                throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");
            }
            // Keeps a reference to the element that was passed in, not to the clone.
            FXMLElement = Element;

            FValue = Element.CloneNode(true);
        }
        /// <summary>
        /// Chooses one of three outputs. With a non-empty FName it builds a new element in
        /// FNamespaceURI and copies only the children of FValue, without its attributes. With no
        /// name it clones FValue whole. With neither it returns null. For example, a value loaded
        /// from &lt;X a="1"&gt;&lt;Y/&gt;&lt;/X&gt; and saved under the name X yields
        /// &lt;X&gt;&lt;Y/&gt;&lt;/X&gt;, losing attribute a.
        /// </summary>
        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
            {
                throw new SBXMLDefs.EElXMLAdESError("No XML document available.");
            }

            string tempVar = this.FName;
            if ((tempVar != null ? tempVar.Length : 0) > 0)
            {
                SBXMLCore.TElXMLDOMElement Result;
                Result = Document.CreateElementNS(FNamespaceURI, FName);

                if (FValue != null)
                {
                    SBXMLCore.TElXMLDOMNode Child;
                    Child = FValue.FirstChild;
                    while (Child != null)
                    {
                        // Each child is cloned into the target Document, so the output does not
                        // share nodes with FValue.
                        Result.AppendChild(Child.CloneNode(true, Document));

                        Child = Child.NextSibling;
                    }
                }
                FXMLElement = Result;
                return Result;
            }
            else if (FValue != null)
            {
                SBXMLCore.TElXMLDOMElement Result;
                // Without a name, the stored element is reproduced as it was, with its own name,
                // namespace and attributes.
                Result = FValue.CloneNode(true, Document) as SBXMLCore.TElXMLDOMElement;

                FXMLElement = Result;
                return Result;
            }
            else
            {
                SBXMLCore.TElXMLDOMElement Result;
                Result = null;

                FXMLElement = Result;
                return Result;
            }
        }
        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLAnyType.MetaClass.instance;
        }
        public TElXMLAnyType(short AVersion) : base(AVersion)
        {
        }

        public TElXMLAnyType(short AVersion, string AName) : base(AVersion, AName)
        {
        }

        public TElXMLAnyType(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
        }

        /// <summary>
        /// The setter goes through SetValue, so the assigned node is not copied and the previous
        /// one is freed.
        /// </summary>
        public SBXMLCore.TElXMLDOMNode Value
        {
            get
            {
                return FValue;
            }
            set
            {
                TElXMLAnyType _this = this;
                _this.SetValue(value);
            }
        }
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            protected internal MetaClass()
            {
            }

            public static new TElXMLAnyType.MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly TElXMLAnyType.MetaClass instance = new TElXMLAnyType.MetaClass();
            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLAnyType);
                }
            }
            /// <summary>
            /// Lets a caller holding only the base MetaClass create a TElXMLAnyType with a chosen
            /// version, name and v1.4.1 handling.
            /// </summary>
            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLAnyType(AVersion, AName, SupportedV141);
            }
            public new object @new(short AVersion, string AName)
            {
                return new TElXMLAnyType(AVersion, AName);
            }
            public new object @new(short AVersion)
            {
                return new TElXMLAnyType(AVersion);
            }
        }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TElXMLAnyTypeList
    {
        /// <summary>
        /// Holds TElXMLAnyType items. Add refuses null, but Insert does not check its argument.
        /// </summary>
        protected System.Collections.ArrayList FItems;

        protected int GetCount()
        {
            return FItems.Count;
        }

        /// <summary>
        /// Valid indexes are 0 to Count-1. Anything else throws an EElXMLAdESError that includes
        /// the index.
        /// </summary>
        protected TElXMLAnyType GetItem(int Index)
        {
            TElXMLAnyTypeList _this = this;
            TElXMLAnyType Result;
            if ((Index >= 0) && (Index < _this.Count))
            {
                Result = FItems[Index] as TElXMLAnyType;
            }
            else
            {
                throw new SBXMLDefs.EElXMLAdESError("Index out of bounds (" + Convert.ToString(Index) + ").");
            }
            return Result;
        }

        public TElXMLAnyTypeList()
        {
            FItems = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Clears this list and then deep-copies each source item into a new TElXMLAnyType built
        /// with AVersion. Because Assign copies only the name and value, every copy takes the
        /// namespace of AVersion, not the namespace of the source item. An empty source leaves this
        /// list empty.
        /// </summary>
        public void Assign(TElXMLAnyTypeList Source, short AVersion)
        {
            TElXMLAnyTypeList _this = this;
            _this.Clear();
            int _tmp_0 = Source.FItems.Count - 1;
            int I = 0;

            if (I <= _tmp_0)
            {
                _tmp_0++;
                do
                {
                    TElXMLAnyType temp_TElXMLAnyType_0 = new TElXMLAnyType(AVersion);

                    temp_TElXMLAnyType_0.Assign(Source.FItems[I] as TElXMLAnyType);
                    FItems.Add(temp_TElXMLAnyType_0);
                    I++;
                } while (I != _tmp_0);
            }
        }
        /// <summary>
        /// Returns the new index, or -1 without adding anything when AItem is null.
        /// </summary>
        public int Add(TElXMLAnyType AItem)
        {
            int Result;
            if (AItem != null)
            {
                Result = FItems.Add(AItem);
            }
            else
            {
                Result = -1;
            }
            return Result;
        }
        /// <summary>
        /// Has no range check of its own, so ArrayList throws ArgumentOutOfRangeException for an
        /// index below 0 or above Count. Null is accepted here.
        /// </summary>
        public void Insert(int Index, TElXMLAnyType AItem)
        {
            FItems.Insert(Index, AItem);
        }
        /// <summary>
        /// Only removes the reference; the item is not freed.
        /// </summary>
        public void Delete(int Index)
        {
            TElXMLAnyTypeList _this = this;
            if ((Index >= 0) && (Index < _this.Count))
            {
                FItems.RemoveAt(Index);
            }
            else
            {
                throw new SBXMLDefs.EElXMLAdESError("Index out of bounds (" + Convert.ToString(Index) + ").");
            }
        }
        /// <summary>
        /// Drops the references without freeing the items, unlike the per-element Clear methods.
        /// </summary>
        public void Clear()
        {
            FItems.Clear();
        }
        public int Count
        {
            get
            {
                TElXMLAnyTypeList _this = this;
                return _this.GetCount();
            }
        }
        /// <summary>
        /// Read-only indexer, so items can only be replaced through Delete and Insert.
        /// </summary>
        public TElXMLAnyType this[int Index]
        {
            get
            {
                TElXMLAnyTypeList _this = this;
                return _this.GetItem(Index);
            }
        }
    }
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public partial class TElXMLObjectIdentifier : TElXMLAdESElement
    {
        /// <summary>
        /// Text of the Description child, kept as an empty string rather than null after
        /// construction and Clear.
        /// </summary>
        protected string FDescription;

        /// <summary>
        /// One string per DocumentationReference child, in document order.
        /// </summary>
        protected SBStringList.TElStringList FDocumentationReferences;

        protected string FIdentifier;

        /// <summary>
        /// One of the xqt codes. Only the three defined values can be saved.
        /// </summary>
        protected short FIdentifierQualifier;

        public TElXMLObjectIdentifier(short AVersion, string AName, bool SupportedV141) : base(AVersion, AName, SupportedV141)
        {
            FIdentifier = "";
            FIdentifierQualifier = __Global.xqtNone;
            FDescription = "";
            FDocumentationReferences = new SBStringList.TElStringList();
        }

        /// <summary>
        /// Rejects any source that is not a TElXMLObjectIdentifier, then copies every field. The
        /// reference list is copied through its Text, so this object keeps its own separate list
        /// instead of sharing the source's.
        /// </summary>
        public override void Assign(TElXMLAdESElement Source)
        {
            if (!(Source is TElXMLObjectIdentifier))
            {
                throw new SBXMLDefs.EElXMLAdESError(__Global.sInvalidTypeCast);
            }

            base.Assign(Source);

            FIdentifier = (Source as TElXMLObjectIdentifier).FIdentifier;
            FIdentifierQualifier = (Source as TElXMLObjectIdentifier).FIdentifierQualifier;
            FDescription = (Source as TElXMLObjectIdentifier).FDescription;
            FDocumentationReferences.Text = (Source as TElXMLObjectIdentifier).FDocumentationReferences.Text;
        }
        public override void Clear()
        {
            base.Clear();

            FIdentifier = "";
            FIdentifierQualifier = __Global.xqtNone;
            FDescription = "";
            FDocumentationReferences.Clear();
        }
        /// <summary>
        /// Returns true only when both Identifier and Description are null or empty and no
        /// references exist. The qualifier is ignored, so an identifier with OIDAsURN set but no
        /// text still counts as empty.
        /// </summary>
        public override bool IsEmpty()
        {
            string tempVar = this.FIdentifier;
            int _tmp_0;
            if (tempVar != null)
            {
                _tmp_0 = tempVar.Length;
            }
            else
            {
                _tmp_0 = 0;
            }
            bool _tmp_1;
            if (_tmp_0 == 0)
            {
                string tempVar_0 = this.FDescription;
                int _tmp_2;
                if (tempVar_0 != null)
                {
                    _tmp_2 = tempVar_0.Length;
                }
                else
                {
                    _tmp_2 = 0;
                }
                _tmp_1 = _tmp_2 == 0;
            }
            else
            {
                _tmp_1 = false;
            }
            return _tmp_1 && (FDocumentationReferences.Count == 0);
        }
        /// <summary>
        /// Clears first, then checks the element the same way TElXMLAnyType does. Each of the three
        /// children is optional. The Qualifier attribute is trimmed and compared ignoring case, so
        /// " oidasuri " gives xqtOIDAsURI. An unrecognised qualifier throws after FIdentifier has
        /// already been set, so the object is left partly filled.
        /// </summary>
        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element)
        {
            Clear();

            if (Element == null)
            {
                throw new SBXMLDefs.EElXMLAdESError("No XML element available.");
            }
            if ((!(Element is SBXMLCore.TElXMLDOMElement)) || (SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(FName)) || (Element.NamespaceURI != FNamespaceURI))
            {
                throw new SBXMLDefs.EElXMLAdESError("Invalid XML element.");
            }
            FXMLElement = Element;

            SBXMLCore.TElXMLDOMElement Node;
            Node = SBXMLSec.__Global.FindChildElementXAdES(Element, "Identifier", FNamespaceURI);

            if (Node != null)
            {
                FIdentifier = SBXMLUtils.__Global.GetStrictTextFromXMLElement(Node);
                string Str;
                Str = SBUtils.__Global.Trim(Node["Qualifier"]).ToLower();

                string tempVar = Str;
                int _tmp_0;
                if (tempVar != null)
                {
                    _tmp_0 = tempVar.Length;
                }
                else
                {
                    _tmp_0 = 0;
                }
                if (_tmp_0 == 0)
                {
                    FIdentifierQualifier = __Global.xqtNone;
                }
                else if (Str.Equals("oidasurn"))
                {
                    FIdentifierQualifier = __Global.xqtOIDAsURN;
                }
                else if (Str.Equals("oidasuri"))
                {
                    FIdentifierQualifier = __Global.xqtOIDAsURI;
                }
                else
                {
                    throw new SBXMLDefs.EElXMLAdESError(__Global.sUnsupportedQualifierType);
                }
            }

            Node = SBXMLSec.__Global.FindChildElementXAdES(Element, "Description", FNamespaceURI);
            if (Node != null)
            {
                FDescription = SBXMLUtils.__Global.GetStrictTextFromXMLElement(Node);
            }

            Node = SBXMLSec.__Global.FindChildElementXAdES(Element, "DocumentationReferences", FNamespaceURI);
            if (Node != null)
            {
                SBXMLCore.TElXMLDOMNode Rslt;
                Rslt = Node.FirstChild;
                while (Rslt != null)
                {
                    // Node type 1 is an element node. Reference children are matched by local name
                    // ignoring case, and their namespace is not checked.
                    if ((Rslt.NodeType == 1) && (SBUtils.__Global.LowerCase(Rslt.LocalName).Equals("documentationreference")))
                    {
                        FDocumentationReferences.Add(SBXMLUtils.__Global.GetStrictTextFromXMLElement((Rslt as SBXMLCore.TElXMLDOMElement)));
                    }

                    Rslt = Rslt.NextSibling;
                }
            }
        }
        /// <summary>
        /// Always writes an Identifier child, even when the identifier is empty. Description is
        /// written only when non-empty, and DocumentationReferences only when the list has entries.
        /// An unsupported qualifier code throws after FXMLElement already points at the half-built
        /// result. With a Formatter, children are attached through it; without one they are
        /// appended directly.
        /// </summary>
        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
            {
                throw new SBXMLDefs.EElXMLAdESError("No XML document available.");
            }

            SBXMLCore.TElXMLDOMElement Result;
            Result = Document.CreateElementNS(FNamespaceURI, FName);

            FXMLElement = Result;

            SBXMLCore.TElXMLDOMElement Node;
            Node = Document.CreateElementNS(FNamespaceURI, "Identifier");

            // xqtNone leaves the Identifier element without a Qualifier attribute, which
            // LoadFromXML reads back as xqtNone.
            switch (FIdentifierQualifier)
            {
                case __Global.xqtNone:
                    break;
                case __Global.xqtOIDAsURN:
                    {
                        Node["Qualifier"] = "OIDAsURN";
                        break;
                    }
                case __Global.xqtOIDAsURI:
                    {
                        Node["Qualifier"] = "OIDAsURI";
                        break;
                    }
                default:
                    throw new SBXMLDefs.EElXMLAdESError(__Global.sUnsupportedQualifierType);
            }

            if (Formatter != null)
            {
                Formatter.AppendElementWithText(Result as SBXMLCore.TElXMLDOMElement, Node as SBXMLCore.TElXMLDOMElement, FIdentifier, 0);
            }
            else
            {
                SBXMLUtils.__Global.AddTextToXMLElement(FIdentifier, Node as SBXMLCore.TElXMLDOMElement);
                Result.AppendChild(Node);
            }
            string tempVar = FDescription;
            int _tmp_0;
            if (tempVar != null)
            {
                _tmp_0 = tempVar.Length;
            }
            else
            {
                _tmp_0 = 0;
            }
            if (_tmp_0 > 0)
            {
                Node = Document.CreateElementNS(FNamespaceURI, "Description");
                if (Formatter != null)
                {
                    Formatter.AppendElementWithText(Result as SBXMLCore.TElXMLDOMElement, Node as SBXMLCore.TElXMLDOMElement, FDescription, 0);
                }
                else
                {
                    SBXMLUtils.__Global.AddTextToXMLElement(FDescription, Node as SBXMLCore.TElXMLDOMElement);
                    Result.AppendChild(Node);
                }
            }

            if (FDocumentationReferences.Count > 0)
            {
                Node = Document.CreateElementNS(FNamespaceURI, "DocumentationReferences");
                if (Formatter != null)
                {
                    // With a formatter, Push and Pop bracket the building of the inner
                    // DocumentationReference elements, and the container is attached to Result
                    // only after Pop. Keep this order when changing the loop.
                    Formatter.Push(Result as SBXMLCore.TElXMLDOMElement);
                }
                int _tmp_1 = FDocumentationReferences.Count - 1;
                int I = 0;

                // Raising the bound makes the do-while write each of the Count references once, in
                // list order.
                if (I <= _tmp_1)
                {
                    _tmp_1++;
                    do
                    {
                        SBXMLCore.TElXMLDOMElement Child;
                        Child = Document.CreateElementNS(FNamespaceURI, "DocumentationReference");
                        if (Formatter != null)
                        {
                            Formatter.AppendElementWithText(Node as SBXMLCore.TElXMLDOMElement, Child as SBXMLCore.TElXMLDOMElement, FDocumentationReferences[I], 0);
                        }
                        else
                        {
                            SBXMLUtils.__Global.AddTextToXMLElement(FDocumentationReferences[I], Child as SBXMLCore.TElXMLDOMElement);
                            Node.AppendChild(Child);
                        }
                        I++;
                    } while (I != _tmp_1);
                }

                if (Formatter != null)
                {
                    Formatter.Pop();
                    Formatter.AppendElement(Result as SBXMLCore.TElXMLDOMElement, Node as SBXMLCore.TElXMLDOMElement);
                }
                else
                {
                    Result.AppendChild(Node);
                }
            }
            return Result;
        }
        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return TElXMLObjectIdentifier.MetaClass.instance;
        }
        public string Description
        {
            get
            {
                return FDescription;
            }
            set
            {
                FDescription = value;
            }
        }
        public SBStringList.TElStringList DocumentationReferences
        {
            get
            {
                return FDocumentationReferences;
            }
        }
        public string Identifier
        {
            get
            {
                return FIdentifier;
            }
            set
            {
                FIdentifier = value;
            }
        }
        /// <summary>
        /// Accepts any short. A value outside the three xqt codes only fails later, when SaveToXML
        /// throws sUnsupportedQualifierType.
        /// </summary>
        public short IdentifierQualifier
        {
            get
            {
                return FIdentifierQualifier;
            }
            set
            {
                FIdentifierQualifier = value;
            }
        }
        /// <summary>
        /// Factory for TElXMLObjectIdentifier, reached through GetMetaClass when only a base
        /// reference is at hand.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public new class MetaClass : TElXMLAdESElement.MetaClass
        {
            protected internal MetaClass()
            {
            }

            public static new TElXMLObjectIdentifier.MetaClass Instance
            {
                get
                {
                    return instance;
                }
            }

            internal static readonly TElXMLObjectIdentifier.MetaClass instance = new TElXMLObjectIdentifier.MetaClass();
            public override Type ActualType
            {
                get
                {
                    return typeof(TElXMLObjectIdentifier);
                }
            }
            public override object @new(short AVersion, string AName, bool SupportedV141)
            {
                return new TElXMLObjectIdentifier(AVersion, AName, SupportedV141);
            }
            public new object @new(short AVersion, string AName)
            {
                return new TElXMLObjectIdentifier(AVersion, AName);
            }
            public new object @new(short AVersion)
            {
                return new TElXMLObjectIdentifier(AVersion);
            }
        }
    }
}
