/*
 * Reads and writes two XML-Signature KeyInfo pieces: a PGPData element carrying a PGP key ID and
 * raw key packets, and an issuer-serial element pairing an issuer distinguished name with a
 * certificate serial number. In each class, LoadFromXML resets the object's state, checks the
 * element's local name and its namespace or prefix, and then fills fields from the child elements
 * it recognises. SaveToXML builds a new element from those fields and returns it for the caller to
 * attach, writing each child through a formatter when one is given. The PGP class can also take
 * its key ID from an attached PGP key via Update, and the issuer-serial class converts the serial
 * bytes to and from decimal or leading-zero text using SBMath big integers.
 */
using System;

namespace SBXMLSec {
    /// <summary>
    /// PGPData key info: it holds a key ID and a list of base64-decoded key packets loaded from XML
    /// or written back, plus optional public or secret key objects from which Update derives the
    /// key ID. A nested MetaClass acts as its factory.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TElXMLKeyInfoPGPData : TElXMLKeyInfoAsymmetricData {
        /// <summary>
        /// Zero, the constructor default, makes SaveToXML write a PGPKeyID child; any other value
        /// leaves the key ID out and writes only packets.
        /// </summary>
        protected internal Int16 FIncludeDataParam;
        protected internal bool FIncludeKeyValue;
        protected internal SBPGPKeys.TElPGPCustomPublicKey FPublicKey;
        protected internal SBPGPKeys.TElPGPCustomSecretKey FSecretKey;
        protected internal string FPassphrase;
        protected internal byte[] FKeyID;
        /// <summary>
        /// Each entry is a byte[] packet; the list is created in both constructors and read back
        /// through the KeyPackets indexer.
        /// </summary>
        protected internal System.Collections.ArrayList FKeyPackets;
    
        protected internal override void LoadFromXML(SBXMLCore.TElXMLDOMNode Element) {
            // Both collections are reset before validation, so a failed load still leaves the
            // object with no key ID and no packets.
            SBUtils.__Global.SetLength(ref FKeyID, 0);
            FKeyPackets.Clear();
            if (Element == null) {
                throw new SBXMLDefs.EElXMLError("No XML element available.");
            }
            // The element is accepted only if its local name is PGPData and either its namespace
            // is xmldsig or its prefix is "ds"; one of the two is enough.
            if (!((Element is SBXMLCore.TElXMLDOMElement) ? (Element.LocalName == "PGPData") : false) 
                    || ((Element.NamespaceURI != @"http://www.w3.org/2000/09/xmldsig#") 
                    && (Element.Prefix != "ds"))) {
                throw new SBXMLDefs.EElXMLError("Invalid XML element.");
            }
            SBXMLCore.TElXMLDOMNode o = Element.FirstChild;
            while (o != null) {
                // Only element nodes (type 1) that are in xmldsig or carry the "ds" prefix count;
                // text, comments and foreign elements are skipped.
                if ((o.NodeType == 1) 
                        && ((o.NamespaceURI == @"http://www.w3.org/2000/09/xmldsig#") || (o.Prefix == "ds"))) {
                    if (o.LocalName == "PGPKeyID") {
                        // Each PGPKeyID replaces the previous value, so with several of them the
                        // last one wins.
                        FKeyID = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(o as SBXMLCore.TElXMLDOMElement));
                    } else  if (o.LocalName == "PGPKeyPacket") {
                        byte[] pkt = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(o as SBXMLCore.TElXMLDOMElement));
                        FKeyPackets.Add(pkt);
                    }
                }
                o = o.NextSibling;
            }
        }
    
        protected internal override SBXMLCore.TElXMLDOMNode SaveToXML(SBXMLCore.TElXMLDOMDocument Document, 
                    [System.Runtime.InteropServices.DefaultParameterValue(null)] SBXMLCore.TElXMLCustomFormatter Formatter) {
            if (Document == null) {
                throw new SBXMLDefs.EElXMLError("No XML document available.");
            }
            // The new element is not appended to the document here; the caller attaches the
            // returned node.
            SBXMLCore.TElXMLDOMNode pgpElement = Document.CreateElementNS(@"http://www.w3.org/2000/09/xmldsig#", "PGPData");
            SBXMLCore.TElXMLDOMElement elem;
            string data;
            if (0 == IncludeDataParam) {
                elem = Document.CreateElementNS(@"http://www.w3.org/2000/09/xmldsig#", "PGPKeyID");
                data = SBXMLUtils.__Global.ConvertToBase64String(FKeyID);
                if (Formatter != null) {
                    // The formatter gets level 1, one step deeper than the issuer-serial children,
                    // which use level 0.
                    Formatter.AppendElementWithText(pgpElement as SBXMLCore.TElXMLDOMElement, elem, data, 1);
                } else  {
                    SBXMLUtils.__Global.AddTextToXMLElement(data, elem);
                    pgpElement.AppendChild(elem);
                }
            }
    
            int packetCount = FKeyPackets.Count;
            int i = 0;
            if (i < packetCount) {
                do {
                    elem = Document.CreateElementNS(@"http://www.w3.org/2000/09/xmldsig#", "PGPKeyPacket");
                    // Packets are read through the bounds-checked indexer rather than the list
                    // directly; the loop only runs when the list has at least one entry.
                    data = SBXMLUtils.__Global.ConvertToBase64String(this[i]);
                    if (Formatter != null) {
                        Formatter.AppendElementWithText(pgpElement as SBXMLCore.TElXMLDOMElement, elem, data, 1);
                    } else  {
                        SBXMLUtils.__Global.AddTextToXMLElement(data, elem);
                        pgpElement.AppendChild(elem);
                    }
                    i++;
                } while (i != packetCount);
            }
    
            return pgpElement;
        }
    
        protected internal int GetKeyPacketCount() {
            return FKeyPackets.Count;
        }
    
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public byte[] GetKeyPackets(int Index) {
            byte[] result;
            if (Index >= 0 && Index < KeyPacketCount) {
                result = FKeyPackets[Index] as byte[];
            } else  {
                throw new SBXMLDefs.EElXMLError(String.Format("Index out of bounds ({0}).", Index));
            }
            return result;
        }
    
        public TElXMLKeyInfoPGPData(bool OwnResources) : base(OwnResources) {
            FIncludeDataParam = (Int16)0;
            FIncludeKeyValue = true;
            FKeyPackets = new System.Collections.ArrayList();
        }
    
        public TElXMLKeyInfoPGPData(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager 
                    Manager, SBCryptoProv.TElCustomCryptoProvider Prov) : base(AOwnResources, Manager, Prov) {
            FIncludeDataParam = (Int16)0;
            FIncludeKeyValue = true;
            FKeyPackets = new System.Collections.ArrayList();
        }
    
        /// <summary>
        /// FDisposed guards against a second run. The public and secret keys are freed only when
        /// the object owns its resources, but the packet list is passed to FreeAndNil in every
        /// case.
        /// </summary>
        public override void Dispose() {
            if (!FDisposed) {
                FDisposed = true;
                try {
                    if (OwnResources) {
                        object TMP16 = FPublicKey;
                        SBUtils.__Global.FreeAndNil(ref TMP16);
                        FPublicKey = TMP16 as SBPGPKeys.TElPGPCustomPublicKey;
                        TMP16 = FSecretKey;
                        SBUtils.__Global.FreeAndNil(ref TMP16);
                        FSecretKey = TMP16 as SBPGPKeys.TElPGPCustomSecretKey;
                    }
                    {
                        object TMP17 = FKeyPackets;
                        SBUtils.__Global.FreeAndNil(ref TMP17);
                        FKeyPackets = TMP17 as System.Collections.ArrayList;
                    }
                } finally {
                }
            }
        }
    
        /// <summary>
        /// Finds a public key and copies its KeyID() into FKeyID. An explicitly set PublicKey takes
        /// precedence; otherwise the public part of a TElPGPSecretKey or TElPGPSecretSubkey is
        /// used. With no key, or a secret key of another type, FKeyID is left as it was, and the
        /// key packets are never touched.
        /// </summary>
        public void Update() {
            byte[] KeyID = new byte[8];
            SBPGPKeys.TElPGPCustomPublicKey publicKey;
            if (FPublicKey != null) {
                publicKey = FPublicKey;
            } else  if (FSecretKey != null) {
                if (FSecretKey is SBPGPKeys.TElPGPSecretKey) {
                    publicKey = (FSecretKey as SBPGPKeys.TElPGPSecretKey).PublicKey;
                } else  if (FSecretKey is SBPGPKeys.TElPGPSecretSubkey) {
                    publicKey = (FSecretKey as SBPGPKeys.TElPGPSecretSubkey).PublicKey;
                } else  {
                    publicKey = null;
                }
            } else  {
                publicKey = null;
            }
            if (publicKey != null) {
                KeyID = publicKey.KeyID();
                {
                    byte[] TMP18 = KeyID;
                    // FKeyID is resized to the length of the returned ID, zero if it is null, and
                    // then filled from it, so the field keeps its own buffer.
                    SBUtils.__Global.SetLength(ref FKeyID, (TMP18 != null) ? ((System.Array)TMP18).Length : 0);
                    SBUtils.__Global.Move(KeyID as System.Array, 0, FKeyID as System.Array, 0, ((FKeyID != null) ? ((System.Array)FKeyID).Length : 0));
                }
            }
        }
    
        /// <summary>
        /// Returns the shared MetaClass singleton, which generic key-info code uses to create this
        /// type.
        /// </summary>
        public override TElXMLKeyInfoData.MetaClass GetMetaClass() {
            return MetaClass.instance;
        }
    
        public Int16 IncludeDataParam {
            get {
                return FIncludeDataParam;
            }
            set {
                FIncludeDataParam = value;
            }
        }
        public bool IncludeKeyValue {
            get {
                return FIncludeKeyValue;
            }
            set {
                FIncludeKeyValue = value;
            }
        }
        public SBPGPKeys.TElPGPCustomPublicKey PublicKey {
            get {
                return FPublicKey;
            }
            set {
                FPublicKey = value;
            }
        }
        public SBPGPKeys.TElPGPCustomSecretKey SecretKey {
            get {
                return FSecretKey;
            }
            set {
                FSecretKey = value;
            }
        }
        public string Passphrase {
            get {
                return FPassphrase;
            }
            set {
                FPassphrase = value;
            }
        }
        /// <summary>
        /// Filled by LoadFromXML or Update, and written by SaveToXML only when IncludeDataParam is
        /// zero.
        /// </summary>
        public byte[] KeyID {
            get {
                return FKeyID;
            }
        }
        public int KeyPacketCount {
            get {
                return GetKeyPacketCount();
            }
        }
        [System.Runtime.CompilerServices.IndexerName("KeyPackets")]
        public byte[] this[int Index] {
            get {
                return GetKeyPackets(Index);
            }
        }
    
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public class MetaClass : TElXMLKeyInfoAsymmetricData.MetaClass {
            protected internal MetaClass() {
            }
            public static MetaClass Instance {
                get {
                    return instance;
                }
            }
            internal readonly static MetaClass instance = new MetaClass();
            public override Type ActualType {
                get {
                    return typeof(TElXMLKeyInfoPGPData);
                }
            }
            public override object @new(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager 
                        Manager, SBCryptoProv.TElCustomCryptoProvider Prov) {
                return new TElXMLKeyInfoPGPData(AOwnResources, Manager, Prov);
            }
            public override object @new(bool OwnResources) {
                return new TElXMLKeyInfoPGPData(OwnResources);
            }
        }
    }
    
    /// <summary>
    /// Issuer-and-serial element, by default ds:X509IssuerSerial, holding an issuer RDN and the
    /// serial number as big-endian-style bytes. HexSerialNumber chooses whether SaveToXML writes
    /// the serial in decimal or in the leading-zero form that LoadFromXML reads back with LInit.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class TElXMLIssuerSerial : SBXMLCore.TElXMLCustomElement {
        protected string FName;
        protected string FNamespaceURI;
        protected string FPrefix;
        protected SBRDN.TElRelativeDistinguishedName FIssuerRDN;
        protected byte[] FSerialNumber;
        protected bool FHexSerialNumber;
    
        public TElXMLIssuerSerial() {
            FIssuerRDN = new SBRDN.TElRelativeDistinguishedName();
            FName = "X509IssuerSerial";
            FNamespaceURI = @"http://www.w3.org/2000/09/xmldsig#";
            FPrefix = "ds";
        }
    
        /// <summary>
        /// The name, namespace and prefix given here are what LoadFromXML checks and SaveToXML uses
        /// for the outer element; the child elements always use the xmldsig namespace.
        /// </summary>
        public TElXMLIssuerSerial(string AName, string ANamespaceURI, string APrefix) {
            FIssuerRDN = new SBRDN.TElRelativeDistinguishedName();
            FName = AName;
            FNamespaceURI = ANamespaceURI;
            FPrefix = APrefix;
        }
    
        public override void Clear() {
            base.Clear();
            FIssuerRDN.Clear();
            SBUtils.__Global.SetLength(ref FSerialNumber, 0);
        }
    
        public bool IsEmpty() {
            // A null serial counts as empty, the same as a zero-length one.
            return (FIssuerRDN.Count == 0) && (((FSerialNumber != null) ? FSerialNumber.Length : 0) == 0);
        }
    
        public override void LoadFromXML(SBXMLCore.TElXMLDOMElement Element) {
            // Clear runs before the null check, so even a call that fails leaves the RDN and
            // serial emptied.
            Clear();
            if (Element == null) {
                throw new SBXMLDefs.EElXMLSecurityError("No XML element available.");
            }
            if (!((Element is SBXMLCore.TElXMLDOMElement) ? (Element.LocalName == FName) : false) 
                    || ((Element.NamespaceURI != FNamespaceURI) && (Element.Prefix != FPrefix))) {
                throw new SBXMLDefs.EElXMLSecurityError("Invalid XML element.");
            }
            // The source element is remembered as FXMLElement only after validation passes.
            FXMLElement = Element;
    
            SBXMLCore.TElXMLDOMElement elem = __Global.FindChildElementSig(Element, "X509SerialNumber");
            if (elem != null) {
                SBMath.TLInt lint;
                SBMath.__Global.LCreate(out lint);
                try {
                    SBMath.TLInt tmp;
                    SBMath.__Global.LCreate(out tmp);
                    try {
                        SBMath.TLInt basis;
                        SBMath.__Global.LCreate(out basis);
                        try {
                            SBMath.TLInt curdigit;
                            SBMath.__Global.LCreate(out curdigit);
                            try {
                                string s = SBUtils.__Global.Trim(SBXMLUtils.__Global.GetStrictTextFromXMLElement(elem));
                                // An empty string, or one starting with '0' (the form SaveToXML
                                // writes when HexSerialNumber is set), goes straight to LInit.
                                // Everything else is taken as a signed decimal number.
                                if (((s == null) ? 0 : s.Length) == 0 || s[0] == '0') {
                                    SBMath.__Global.LInit(ref lint, s);
                                } else  {
                                    try {
                                        string sabs;
                                        bool sign;
                                        // A leading '-' is stripped and recorded as Sign = false;
                                        // SaveToXML treats Sign false as negative too.
                                        if (s[0] == '-') {
                                            sabs = s.Substring(1);
                                            sign = false;
                                        } else  {
                                            sabs = s;
                                            sign = true;
                                        }
                                        SBMath.__Global.LZero(ref lint);
                                        basis.Length = 1;
                                        basis.Digits[0] = (UInt32)10;
                                        curdigit.Length = 1;
                                        int digitCount = sabs.Length;
                                        int i = 0;
                                        if (i < digitCount) {
                                            // Horner's method, lint = lint * 10 + digit, applied
                                            // left to right; for "123" lint goes 0, 1, 12, 123.
                                            do {
                                                SBMath.__Global.LMult(lint, basis, ref tmp);
                                                curdigit.Digits[0] = (UInt32)(SBUtils.__Global.StrToInt(new String(sabs[i + 0], 1)));
                                                SBMath.__Global.LAdd(tmp, curdigit, ref lint);
                                                i++;
                                            } while (i != digitCount);
                                        }
                                        lint.Sign = sign;
                                    } catch {
                                        SBMath.__Global.LInit(ref lint, s);
                                    }
    
                                }
                                byte[] ptr = null;
                                SBUtils.__Global.LIntToPointer(lint, ref ptr);
                                int skip = 0;
                                // Leading zero bytes are dropped only while the byte after them is
                                // below 128 and at least three bytes remain from the current
                                // position. One zero stays in front of a byte of 128 or more, and
                                // the result is never cut below two bytes. For 00 00 00 7F 01 the
                                // skip count reaches 3 and leaves 7F 01; for 00 00 80 01 it stops
                                // at 1 and leaves 00 80 01.
                                do {
                                    {
                                        byte[] TMP19 = ptr;
                                        if (!(((TMP19 != null) ? ((System.Array)TMP19).Length : 0) > (skip + 2) && ptr[skip] == 0 && ptr[skip + 1] < 128)) {
                                            break;
                                        }
                                    }
                                    skip++;
                                } while (true);
                                {
                                    byte[] TMP20 = ptr;
                                    SBUtils.__Global.SetLength(ref FSerialNumber, ((TMP20 != null) ? ((System.Array)TMP20).Length : 0) - skip);
                                    SBUtils.__Global.Move(ptr as System.Array, skip, FSerialNumber as System.Array, 0, ((FSerialNumber != null) ? ((System.Array)FSerialNumber).Length : 0));
                                }
    
                            } finally {
                                // The nested try/finally blocks release the four big integers in
                                // reverse order of creation, on success and on exception alike.
                                SBMath.__Global.LDestroy(ref curdigit);
                            }
                        } finally {
                            SBMath.__Global.LDestroy(ref basis);
                        }
    
                    } finally {
                        SBMath.__Global.LDestroy(ref tmp);
                    }
    
                } finally {
                    SBMath.__Global.LDestroy(ref lint);
                }
            }
    
            // A missing X509IssuerName or X509SerialNumber child leaves that part as Clear left
            // it, with no error.
            elem = __Global.FindChildElementSig(Element, "X509IssuerName");
            if (elem != null) {
                __Global.ExtractRDN(SBXMLUtils.__Global.GetStrictTextFromXMLElement(elem), FIssuerRDN);
            }
        }
    
        public override SBXMLCore.TElXMLDOMElement SaveToXML(SBXMLCore.TElXMLDOMDocument Document, 
                    SBXMLCore.TElXMLCustomFormatter Formatter) {
            if (Document == null) {
                throw new SBXMLDefs.EElXMLError("No XML document available.");
            }
            SBXMLCore.TElXMLDOMElement elem = Document.CreateElementNS(FNamespaceURI, FName);
            // The newly built element replaces any loaded one as FXMLElement.
            FXMLElement = elem;
            // Unlike the outer element, this child is always in the xmldsig namespace whatever
            // FNamespaceURI is; the same holds for X509SerialNumber.
            SBXMLCore.TElXMLDOMElement child = Document.CreateElementNS(@"http://www.w3.org/2000/09/xmldsig#", "X509IssuerName");
            if (Formatter != null) {
                Formatter.AppendElementWithText(elem, child, __Global.FormatRDN(FIssuerRDN), 0);
            } else  {
                SBXMLUtils.__Global.AddTextToXMLElement(__Global.FormatRDN(FIssuerRDN), child);
                elem.AppendChild(child);
            }
    
            child = Document.CreateElementNS(@"http://www.w3.org/2000/09/xmldsig#", "X509SerialNumber");
            string s;
            SBMath.TLInt lint;
            SBMath.__Global.LCreate(out lint);
            try {
                byte[] ptr = FSerialNumber;
                // The bytes are converted only when the serial is non-empty, so a null or empty
                // serial is formatted from the freshly created lint.
                if (((ptr != null) ? ((System.Array)ptr).Length : 0) > 0) {
                    SBUtils.__Global.PointerToLInt(ref lint, ptr);
                }
                if (HexSerialNumber) {
                    // The prefixed '0' is what lets LoadFromXML tell this form from decimal text.
                    s = '0' + SBMath.__Global.LToStr(lint);
                } else  {
                    SBMath.TLInt basis;
                    SBMath.__Global.LCreate(out basis);
                    try {
                        SBMath.TLInt divresult;
                        SBMath.__Global.LCreate(out divresult);
                        try {
                            SBMath.__Global.LInit(ref basis, "A");
                            s = "";
                            // Each pass divides by 10^9, keeps the quotient as the new lint and
                            // the remainder in divresult, and prepends the remainder as a
                            // nine-digit group. The last, most significant group is written
                            // without padding. For 1234567890123 the first pass gives "567890123"
                            // with 1234 left, and the second gives "1234567890123".
                            while (!SBMath.__Global.LNull(lint)) {
                                SBMath.__Global.LDivSh(lint, 1000000000U, basis, divresult);
                                SBMath.__Global.LCopy(ref lint, basis);
                                if (SBMath.__Global.LNull(lint)) {
                                    if (divresult.Length == 1) {
                                        s = SBUtils.__Global.IntToStr((Int32)divresult.Digits[0]) + s;
                                    }
                                } else  {
                                    // A remainder whose Length is not 1 is written as 0, which
                                    // pads it to "000000000".
                                    s = ((divresult.Length == 1) ? (Int32)divresult.Digits[0] : 0).ToString("D9") + s;
                                }
                            }
                            if (!lint.Sign) {
                                s = '-' + s;
                            }
                            // A zero serial produces no digit groups, so it is written as "0".
                            if (((s == null) ? 0 : s.Length) == 0) {
                                s = "0";
                            }
                        } finally {
                            SBMath.__Global.LDestroy(ref divresult);
                        }
    
                    } finally {
                        SBMath.__Global.LDestroy(ref basis);
                    }
                }
            } finally {
                SBMath.__Global.LDestroy(ref lint);
            }
            if (Formatter != null) {
                Formatter.AppendElementWithText(elem, child, s, 0);
            } else  {
                SBXMLUtils.__Global.AddTextToXMLElement(s, child);
                elem.AppendChild(child);
            }
            return elem;
        }
    
        /// <summary>
        /// Read-only reference to the RDN object owned by this instance; callers edit it in place,
        /// and Clear and LoadFromXML reset it.
        /// </summary>
        public SBRDN.TElRelativeDistinguishedName IssuerRDN {
            get {
                return FIssuerRDN;
            }
        }
        /// <summary>
        /// The setter stores the given array reference as it is, with no leading-zero trimming like
        /// the one LoadFromXML applies.
        /// </summary>
        public byte[] SerialNumber {
            get {
                return FSerialNumber;
            }
            set {
                FSerialNumber = value;
            }
        }
        public bool HexSerialNumber {
            get {
                return FHexSerialNumber;
            }
            set {
                FHexSerialNumber = value;
            }
        }
    }
}
