/*
 * Represents a XAdES timestamp element: an optional Id, a canonicalization method, a list of
 * includes, and optional encapsulated and XML timestamp children. LoadFromXML clears the object
 * and then reads these parts from a DOM element, while SaveToXML writes them back in a fixed
 * order. Timestamp hashes the data of every include with the client's hash algorithm, sends the
 * digest to the TSP client and stores the reply. GetTimestampInfo parses that stored reply, and
 * CheckTimestamp rehashes the includes and compares the result with the parsed message imprint.
 * The two timestamp children are created on demand by their property getters, so the fields can
 * stay null until then.
 */
using SBXMLCore;
using SBUtils;
using SBXMLDefs;
using SBXMLSec;
using SBXMLUtils;
using SBTSPClient;
using SBCryptoProv;
using SBHashFunction;
using System;

namespace SBXMLAdES {

    // <summary>
    // Base class implementing timestamp elements as specified by XAdES v1.2.2.
    // </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto),System.Runtime.InteropServices.ComVisible(true)]
    public partial class TElXMLTimestamp_v1_2_2 : TElXMLCustomTimestamp
    {
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        public class MetaClass : TElXMLCustomTimestamp.MetaClass
        {
            protected internal MetaClass() {}
            public static MetaClass Instance { get { return instance; } }
            internal static readonly MetaClass instance = new MetaClass();
            public override Type ActualType { get { return typeof(TElXMLTimestamp_v1_2_2); } }
            public override Object @new(short AVersion, String AName, bool SupportedV141) { return new TElXMLTimestamp_v1_2_2(AVersion,AName,SupportedV141); }
            public Object @new(short AVersion, String AName) { return new TElXMLTimestamp_v1_2_2(AVersion,AName); }
            public Object @new(short AVersion) { return new TElXMLTimestamp_v1_2_2(AVersion); }
        }

    protected string FID;
    /// <summary>
    /// Passed to every include when hashing and written out as a URI. It defaults to 1 and falls
    /// back to 1 when a loaded element has no CanonicalizationMethod child.
    /// </summary>
    protected short FCanonicalizationMethod;
    protected TElXMLEncapsulatedPKIData FEncapsulatedTimestamp;
    protected TElXMLAnyType FXMLTimestamp;
    protected TElXMLIncludeList FIncludes;
    /// <summary>
    /// Creates the child on first use with the current version, so the property getter never
    /// returns null. IsEmpty and SaveToXML read the field directly instead.
    /// </summary>
    protected TElXMLEncapsulatedPKIData GetEncapsulatedTimestamp()
    {
        if (FEncapsulatedTimestamp == null)
            FEncapsulatedTimestamp = new TElXMLEncapsulatedPKIData(FVersion, "EncapsulatedTimeStamp");
        return FEncapsulatedTimestamp;
    }
    protected TElXMLAnyType GetXMLTimestamp()
    {
        if (FXMLTimestamp == null)
            FXMLTimestamp = new TElXMLAnyType(FVersion, "XMLTimeStamp");
        return FXMLTimestamp;
    }
        
        public TElXMLTimestamp_v1_2_2(short AVersion, string AName, bool SupportedV141): base(AVersion, AName, SupportedV141)
        {
            this.FID = "";
            this.FCanonicalizationMethod = 1;
            this.FIncludes = new TElXMLIncludeList();
        }
        
        /// <summary>
        /// Restores the constructor defaults, then releases both lazily created children through
        /// FreeAndNil and stores back what it leaves. The property getters and Timestamp re-create
        /// a child whenever its field is null.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            this.FID = "";
            this.FCanonicalizationMethod = 1;
            this.FIncludes.Clear();
            
            {
                Object __temp1 = this.FEncapsulatedTimestamp;
                SBUtils.__Global.FreeAndNil(ref __temp1);
                this.FEncapsulatedTimestamp = __temp1 as TElXMLEncapsulatedPKIData;
            }
            
            {
                Object __temp1 = this.FXMLTimestamp;
                SBUtils.__Global.FreeAndNil(ref __temp1);
                this.FXMLTimestamp = __temp1 as TElXMLAnyType;
            }
        }
        
        /// <summary>
        /// Empty means: no Id (null or ""), each child either absent or empty, and no includes. The
        /// canonicalization method is not checked, so an object that differs only in that value
        /// still counts as empty.
        /// </summary>
        public override bool IsEmpty()
        {
            string s;
            
            s = this.FID;
            {
                int length = s == null ? 0 : s.Length;
                return length == 0 && (this.FEncapsulatedTimestamp == null || this.FEncapsulatedTimestamp.IsEmpty()) && (this.FXMLTimestamp == null || this.FXMLTimestamp.IsEmpty()) && this.FIncludes.Count == 0;
            }
        }
        
        public override void LoadFromXML(TElXMLDOMElement Element)
        {
            TElXMLTimestamp_v1_2_2 __ElXMLTimestamp_v1_2_2Self = this;
            // Clearing first means an exception thrown below leaves the object reset rather than
            // holding old values.
            this.Clear();
            if (Element == null)
                throw new EElXMLAdESError("No XML element available.");
            // The local name is compared case-insensitively, but the namespace must match exactly.
            if (!(Element is TElXMLDOMElement) || SBUtils.__Global.LowerCase(Element.LocalName) != SBUtils.__Global.LowerCase(this.FName) || Element.NamespaceURI != this.FNamespaceURI)
                throw new EElXMLAdESError("Invalid XML element.");
            this.FXMLElement = Element;
            this.FID = Element["Id"];
            TElXMLDOMElement canonMethod;
            
            // Searched in the signature namespace, not the XAdES one. If the element is absent,
            // the default method 1 is used.
            canonMethod = SBXMLSec.__Global.FindChildElementSig(Element, "CanonicalizationMethod");
            if (canonMethod != null)
                this.FCanonicalizationMethod = SBXMLUtils.__Global.URIToCanonicalizationMethod(canonMethod["Algorithm"]);
            else
                this.FCanonicalizationMethod = 1;
            TElXMLDOMElement encapsTimestamp;
            
            encapsTimestamp = SBXMLSec.__Global.FindChildElementXAdES(Element, "EncapsulatedTimeStamp", this.FNamespaceURI);
            if (encapsTimestamp != null)
                __ElXMLTimestamp_v1_2_2Self.EncapsulatedTimestamp.LoadFromXML(encapsTimestamp);
            TElXMLDOMElement xmlTimestamp;
            
            xmlTimestamp = SBXMLSec.__Global.FindChildElementXAdES(Element, "XMLTimeStamp", this.FNamespaceURI);
            if (xmlTimestamp != null)
                __ElXMLTimestamp_v1_2_2Self.XMLTimestamp.LoadFromXML(xmlTimestamp);
            TElXMLDOMNode current;
            
            current = Element.FirstChild;
            while (current != null)
            {
                // Every direct child element whose local name is "include" in any letter case is
                // loaded, whatever its namespace, and added in document order.
                if (current.NodeType == 1 && SBUtils.__Global.LowerCase(current.LocalName) == "include")
                {
                    TElXMLInclude include;
                    
                    include = new TElXMLInclude(this.FVersion);
                    try
                    {
                        include.LoadFromXML(current as TElXMLDOMElement);
                        this.FIncludes.Add(include);
                    }
                    catch
                    {
                        // Releases only the include that failed and rethrows; includes already
                        // added before it stay in the list.
                        Object __temp1 = include;
                        SBUtils.__Global.FreeAndNil(ref __temp1);
                        include = __temp1 as TElXMLInclude;
                        throw;
                    }
                }
                current = current.NextSibling;
            }
        }
        
        public override TElXMLDOMElement SaveToXML(TElXMLDOMDocument Document, TElXMLCustomFormatter Formatter)
        {
            if (Document == null)
                throw new EElXMLAdESError("No XML document available.");
            TElXMLDOMElement result;
            
            // FXMLElement points at the new element before any children are added.
            result = Document.CreateElementNS(FNamespaceURI, FName);
            this.FXMLElement = result;
            string s;
            
            s = this.FID;
            {
                int length = s == null ? 0 : s.Length;
                if (length > 0)
                    result["Id"] = this.FID;
            }
            // Counting idiom: i becomes Count and k runs 0..Count-1. For example, 3 includes give
            // k = 0, 1, 2, and an empty list skips the loop.
            int i = this.FIncludes.Count - 1;
            int k = 0;
            TElXMLDOMElement elem;
            if (k <= i)
            {
                i++;
                do
                {
                    // With a formatter, the formatter appends the child; without one, the child's
                    // own SaveToXML output is appended directly.
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(result, this.FIncludes[k], Document);
                    }
                    else
                    {
                        elem = this.FIncludes[k].SaveToXML(Document);
                        result.AppendChild(elem);
                    }
                    k++;
                }
                while (k != i);
            }
            
            // Written after all includes and always present, even when the method is the default.
            elem = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "CanonicalizationMethod");
            elem["Algorithm"] = SBXMLUtils.__Global.CanonicalizationMethodToURI(this.FCanonicalizationMethod);
            if (Formatter != null)
                Formatter.AppendElement(result, elem);
            else
                result.AppendChild(elem);
            // Absent or empty children are not written, so a child created only by reading the
            // property produces no output while it stays empty.
            if (this.FEncapsulatedTimestamp != null && !this.FEncapsulatedTimestamp.IsEmpty())
            {
                if (Formatter != null)
                {
                    Formatter.AppendElement(result, this.FEncapsulatedTimestamp, Document);
                }
                else
                {
                    TElXMLDOMElement elem1;
                    
                    elem1 = this.FEncapsulatedTimestamp.SaveToXML(Document);
                    result.AppendChild(elem1);
                }
            }
            if (this.FXMLTimestamp != null && !this.FXMLTimestamp.IsEmpty())
            {
                if (Formatter != null)
                {
                    Formatter.AppendElement(result, this.FXMLTimestamp, Document);
                }
                else
                {
                    TElXMLDOMElement elem1;
                    
                    elem1 = this.FXMLTimestamp.SaveToXML(Document);
                    result.AppendChild(elem1);
                }
            }
            return result;
        }
        
        /// <summary>
        /// Returns null without creating the child when no encapsulated timestamp exists. If
        /// ParseCMS returns anything other than 0, the partly filled info object is released and
        /// whatever FreeAndNil leaves is returned.
        /// </summary>
        public override TElClientTSPInfo GetTimestampInfo()
        {
            TElClientTSPInfo result = null;
            if (this.FEncapsulatedTimestamp == null)
                return result;
            result = new TElClientTSPInfo();
            if (result.ParseCMS(this.FEncapsulatedTimestamp.Data) != 0)
            {
                Object __temp1 = result;
                SBUtils.__Global.FreeAndNil(ref __temp1);
                result = __temp1 as TElClientTSPInfo;
            }
            return result;
        }
        
        /// <summary>
        /// Verifies only the includes against the imprint in the supplied Info; the stored
        /// encapsulated token is not consulted here. The result is false for a null Info or when
        /// the imprint yields algorithm 0.
        /// </summary>
        public override bool CheckTimestamp(TElClientTSPInfo Info, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
        {
            bool result = false;
            if (Info == null)
                return result;
            byte[] msgImprint = null;
            int hashAlgorithm = SBXMLAdES.__Global.ParseTimestampMessageImprint(Info, ref msgImprint);
            if (hashAlgorithm == 0)
                return result;
            TElHashFunction messageDigest = new TElHashFunction(hashAlgorithm, (TElCPParameters)null, Manager, Prov);
            try
            {
                int i = this.FIncludes.Count - 1;
                int k = 0;
                if (k <= i)
                {
                    i++;
                    do
                    {
                        // Includes are hashed in list order with the current canonicalization
                        // method. The order and the method must match those used when the
                        // timestamp was requested, or the digests differ.
                        this.FIncludes[k].ProcessIncludeData(this.FCanonicalizationMethod, messageDigest);
                        k++;
                    }
                    while (k != i);
                }
                byte[] messageHash;
                
                messageHash = messageDigest.Finish();
                {
                    // A length mismatch, such as a 32-byte imprint against a 20-byte hash, returns
                    // false without comparing content.
                    int length = msgImprint == null ? 0 : ((Array)msgImprint).Length;
                    {
                        int length1 = messageHash == null ? 0 : ((Array)messageHash).Length;
                        if (length == length1)
                            result = SBUtils.__Global.CompareContent(msgImprint, messageHash);
                        else
                            result = false;
                    }
                }
            }
            finally
            {
                // Runs even if ProcessIncludeData throws, so the hash object is released on every
                // path.
                Object __temp1 = messageDigest;
                SBUtils.__Global.FreeAndNil(ref __temp1);
                messageDigest = __temp1 as TElHashFunction;
            }
            return result;
        }

        /// <summary>
        /// Empties any previously stored token before doing anything else. A null TSPClient
        /// therefore returns 0 with the token left empty.
        /// </summary>
        public override int Timestamp(TElCustomTSPClient TSPClient, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
        {
            if (this.FEncapsulatedTimestamp == null)
                this.FEncapsulatedTimestamp = new TElXMLEncapsulatedPKIData(this.FVersion, "EncapsulatedTimeStamp");
            SBUtils.__Global.SetLength(ref this.FEncapsulatedTimestamp.FData, 0);
            byte[] data = null;

            SBUtils.__Global.SetLength(ref data, 0);
            int result = 0;
            if (TSPClient == null)
                return result;
            TElHashFunction messageDigest = new TElHashFunction(TSPClient.HashAlgorithm, (TElCPParameters)null, Manager, Prov);
            try
            {
                int i = this.FIncludes.Count - 1;
                int k = 0;
                if (k <= i)
                {
                    i++;
                    do
                    {
                        this.FIncludes[k].ProcessIncludeData(this.FCanonicalizationMethod, messageDigest);
                        k++;
                    }
                    while (k != i);
                }
                // The digest of all includes is what gets sent to the server, not the include data
                // itself.
                data = messageDigest.Finish();
            }
            finally
            {
                Object __temp1 = messageDigest;
                SBUtils.__Global.FreeAndNil(ref __temp1);
                messageDigest = __temp1 as TElHashFunction;
            }
            int serverResult;
            int failureInfo;
            byte[] replyCMS;

            // The server status and failure info are not kept. Only a call result of 0 stores the
            // reply CMS; any other result leaves the token empty.
            result = TSPClient.Timestamp(data, out serverResult, out failureInfo, out replyCMS);
            if (result == 0)
                this.FEncapsulatedTimestamp.FData = replyCMS;
            return result;
        }
        
        public override TElXMLAdESElement.MetaClass GetMetaClass()
        {
            return MetaClass.instance;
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
        
        public short CanonicalizationMethod
        {
            get
            {
                return FCanonicalizationMethod;
            }
            set
            {
                FCanonicalizationMethod = value;
            }
        }
        
        /// <summary>
        /// Assigning null is allowed; the next read creates a fresh empty child.
        /// </summary>
        public TElXMLEncapsulatedPKIData EncapsulatedTimestamp
        {
            get
            {
                TElXMLTimestamp_v1_2_2 __ElXMLTimestamp_v1_2_2Self = this;
                return __ElXMLTimestamp_v1_2_2Self.GetEncapsulatedTimestamp();
            }
            set
            {
                FEncapsulatedTimestamp = value;
            }
        }
        
        public TElXMLAnyType XMLTimestamp
        {
            get
            {
                TElXMLTimestamp_v1_2_2 __ElXMLTimestamp_v1_2_2Self = this;
                return __ElXMLTimestamp_v1_2_2Self.GetXMLTimestamp();
            }
            set
            {
                FXMLTimestamp = value;
            }
        }
        
        /// <summary>
        /// Includes must be added here before calling Timestamp or CheckTimestamp, because both
        /// hash exactly this list.
        /// </summary>
        public TElXMLIncludeList Includes
        {
            get
            {
                return FIncludes;
            }
        }
    }
}
