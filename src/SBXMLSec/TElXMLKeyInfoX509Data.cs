/*
 * Holds the X509Data part of a signature key info and converts it to and from XML: issuer/serial
 * pairs, subject names, subject key identifiers, certificates and one CRL. The short bit mask
 * IncludeDataParams links the steps. LoadFromXML resets the mask and sets one bit per kind of
 * child found, and SaveToXML writes a kind only when its bit is set. Update rebuilds the three
 * lists from the attached certificate or certificate storage. Whether the certificate and storage
 * are freed by Dispose follows OwnResources.
 */
namespace SBXMLSec {
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBX509;
using SBXMLCore;
using SBXMLDefs;
using SBXMLUtils;
using SBASN1Tree;
using SBUtils;
using SBCryptoProv;
using SBRDN;
using SBASN1;
using System.ComponentModel;
using SBHMAC;
using SBPKCS7;
using SBCustomCertStorage;
using Microsoft.Win32;
using SBPublicKeyCrypto;
using SBPKCS12;
using SBOCSPClient;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
[ComVisible(true)]
public class TElXMLKeyInfoX509Data : TElXMLKeyInfoAsymmetricData
{
    /// <summary>
    /// The single certificate used when no storage is attached; once a second certificate is loaded
    /// from XML, both move into FCertStorage and this field is reset.
    /// </summary>
    protected internal SBX509.TElX509Certificate FCertificate = null;
    /// <summary>
    /// When set, takes precedence over FCertificate in SaveToXML and in Update, which then use
    /// every certificate it holds.
    /// </summary>
    protected internal SBCustomCertStorage.TElCustomCertStorage FCertStorage = null;
    /// <summary>
    /// Bit mask of what SaveToXML emits: 1 issuer/serials, 2 SKIs, 4 subject names, 8 certificates,
    /// 16 the CRL. For example 13 = 1 + 4 + 8 writes issuer/serials, subject names and
    /// certificates, but no SKIs or CRL.
    /// </summary>
    protected internal short FIncludeDataParams = 0;

    protected internal bool FIncludeKeyValue = false;

    /// <summary>
    /// Hold TElXMLIssuerSerial, TElRelativeDistinguishedName and byte[] entries respectively; the
    /// getters and SaveToXML cast each item back to that type.
    /// </summary>
    protected internal System.Collections.ArrayList FIssuerSerials;
    protected internal System.Collections.ArrayList FSubjectRDNs;
    protected internal System.Collections.ArrayList FSKIs;
    /// <summary>
    /// Raw CRL bytes from the last X509CRL element read; only LoadFromXML assigns this field.
    /// </summary>
    protected internal byte[] FCRLData = null;
    /// <summary>
    /// Copied onto each issuer/serial entry in SaveToXML just before that entry is written.
    /// </summary>
    protected internal bool FHexSerialNumber = false;
    /// <summary>
    /// Empties only the three lists; the certificate, storage, CRL bytes and bit mask keep their
    /// values, so repeated loads can add certificates to whatever is already held.
    /// </summary>
    protected internal void Clear() { 

        FIssuerSerials.Clear();
        FSubjectRDNs.Clear();
        FSKIs.Clear();

    }

    /// <summary>
    /// Parses an X509Data element, rebuilding the lists and the bit mask from its children.
    /// </summary>
    protected internal override void LoadFromXML(SBXMLCore.TElXMLDOMNode Element) { 

        SBXMLSec.TElXMLIssuerSerial IssuerSerial = null;
        SBRDN.TElRelativeDistinguishedName SubjectRDN = null;
        byte[] TempBuffer;
        SBX509.TElX509Certificate Certificate = null;

        // The lists are emptied before the null and name checks, so a call that throws on a bad
        // element still leaves them empty.
        Clear();
        if (Element == null) { 
            throw new SBXMLDefs.EElXMLError("No XML element available.");
        } 

        if ((!(Element is SBXMLCore.TElXMLDOMElement) || (Element.LocalName != "X509Data")) || ((Element.NamespaceURI != "http://www.w3.org/2000/09/xmldsig#") && (Element.Prefix != "ds"))) { 
            throw new SBXMLDefs.EElXMLError("Invalid XML element.");
        } 

        // Starting from zero, the mask ends up describing only the kinds present. For example, an
        // element holding one X509Certificate and one X509SKI gives 8 | 2 = 10.
        FIncludeDataParams = 0;

        // Element is reused as the child cursor. Only element nodes (DOM type 1) in the signature
        // namespace or with the ds prefix are examined, so text and comments are skipped, and
        // unknown local names are ignored.
        for (Element = Element.FirstChild; Element != null; Element = Element.NextSibling) { 
            if ((Element.NodeType == 1) && ((Element.NamespaceURI == "http://www.w3.org/2000/09/xmldsig#") || (Element.Prefix == "ds"))) { 
                if (Element.LocalName == "X509IssuerSerial") { 
                    IssuerSerial = new TElXMLIssuerSerial();
                    IssuerSerial.LoadFromXML(Element as SBXMLCore.TElXMLDOMElement);
                    // An issuer/serial is kept only when it has an issuer name or a non-empty
                    // serial; an entry with neither is freed and sets no bit.
                    if ((IssuerSerial.IssuerRDN.Count > 0) || ((IssuerSerial.SerialNumber != null) ? IssuerSerial.SerialNumber.Length: 0) > 0 ) { 
                        FIssuerSerials.Add(IssuerSerial);
                        FIncludeDataParams |= 1;
                    } else { 
                        object TempObject = IssuerSerial;
                        SBUtils.__Global.FreeAndNil(ref TempObject);
                        IssuerSerial = TempObject as TElXMLIssuerSerial;
                    } 
                } else if (Element.LocalName == "X509SubjectName") { 
                    SubjectRDN = new SBRDN.TElRelativeDistinguishedName();
                    // The element text is parsed into an RDN; a subject name that yields no
                    // attributes is freed and sets no bit.
                    __Global.ExtractRDN(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Element as SBXMLCore.TElXMLDOMElement), SubjectRDN);
                    if (SubjectRDN.Count > 0) { 
                        FSubjectRDNs.Add(SubjectRDN);
                        FIncludeDataParams |= 4;
                    } else { 
                        object TempObject = SubjectRDN;
                        SBUtils.__Global.FreeAndNil(ref TempObject);
                        SubjectRDN = TempObject as SBRDN.TElRelativeDistinguishedName;
                    } 
                } else if (Element.LocalName == "X509SKI") { 
                    // Text that decodes to no bytes adds nothing and leaves bit 2 clear.
                    TempBuffer = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Element as SBXMLCore.TElXMLDOMElement));
                    if ((TempBuffer != null ? TempBuffer.Length : 0) > 0 ) { 
                        FSKIs.Add(TempBuffer);
                        FIncludeDataParams |= 2;
                    } 
                } else if (Element.LocalName == "X509Certificate") { 
                    TempBuffer = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Element as SBXMLCore.TElXMLDOMElement));
                    if ((TempBuffer != null ? TempBuffer.Length : 0) > 0 ) { 
                        // The certificate uses this item's crypto provider manager. If parsing
                        // fails, the certificate is freed and the exception leaves LoadFromXML,
                        // with the earlier children already applied.
                        Certificate = new SBX509.TElX509Certificate((SBUtils.TSBComponentBase)null);
                        Certificate.CryptoProviderManager = FCryptoProviderManager;
                        try 
                        {
                            Certificate.LoadFromBuffer(TempBuffer, 0, TempBuffer != null ? TempBuffer.Length : 0);
                            FIncludeDataParams |= 8;
                        }
                        catch
                        {
                            object TempObject = Certificate;
                            SBUtils.__Global.FreeAndNil(ref TempObject);
                            Certificate = TempObject as SBX509.TElX509Certificate;
                            throw;
                        }
                        // Loading any certificate makes this item own its certificate resources,
                        // so Dispose later frees them.
                        FOwnResources = true;
                        // The first certificate goes into FCertificate. When a second arrives, a
                        // memory storage is created, both are added, and both standalone objects
                        // are freed, so from then on every certificate lives in FCertStorage. If a
                        // storage is already attached, each new certificate is added straight to
                        // it.
                        if (FCertificate != null) { 
                            if (FCertStorage == null) { 
                                FCertStorage = new SBCustomCertStorage.TElMemoryCertStorage(null);
                                FCertStorage.CryptoProviderManager = FCryptoProviderManager;
                            } 
                            FCertStorage.Add(FCertificate, true);
                            object TempObject = FCertificate;
                            SBUtils.__Global.FreeAndNil(ref TempObject);
                            FCertificate = TempObject as SBX509.TElX509Certificate;
                            FCertStorage.Add(Certificate, true);
                            object TempObject1 = Certificate;
                            SBUtils.__Global.FreeAndNil(ref TempObject1);
                            Certificate = TempObject1 as SBX509.TElX509Certificate;
                        } else { 
                            if (FCertStorage != null) { 
                                FCertStorage.Add(Certificate, true);
                                object TempObject = Certificate;
                                SBUtils.__Global.FreeAndNil(ref TempObject);
                                Certificate = TempObject as SBX509.TElX509Certificate;
                            } else { 
                                FCertificate = Certificate;
                            } 
                        } 
                    } 
                } else if (Element.LocalName == "X509CRL") { 
                    // The CRL is taken as is: bit 16 is set even if the text decodes to nothing,
                    // and a later X509CRL element replaces an earlier one.
                    FCRLData = SBXMLUtils.__Global.ConvertFromBase64String(SBXMLUtils.__Global.GetStrictTextFromXMLElement(Element as SBXMLCore.TElXMLDOMElement));
                    FIncludeDataParams |= 16;
                } 
            } 
        } 
    } 

    /// <summary>
    /// Builds a new X509Data element in Document. Child groups are written in a fixed order
    /// (issuer/serials, subject names, SKIs, certificates, CRL), whatever order they were read in.
    /// With a Formatter each child is handed to it for appending; otherwise the child is appended
    /// directly.
    /// </summary>
    protected internal override SBXMLCore.TElXMLDOMNode SaveToXML(SBXMLCore.TElXMLDOMDocument Document, SBXMLCore.TElXMLCustomFormatter Formatter = default(SBXMLCore.TElXMLCustomFormatter)) { 
         SBXMLCore.TElXMLDOMNode Result;

        SBXMLCore.TElXMLDOMElement IssuerSerial;
        SBXMLCore.TElXMLDOMElement SubjectRDN;
        SBXMLCore.TElXMLDOMElement SKI;
        SBXMLCore.TElXMLDOMElement Certificate;
        SBXMLCore.TElXMLDOMElement CRL;
        byte[] TempBuffer = null;
        string TempStr;

        TElXMLKeyInfoX509Data __self = this;
        if (Document == null) { 
            throw new SBXMLDefs.EElXMLError("No XML document available.");
        } 

        Result = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "X509Data");

        /*! Format issuer/serials here !*/

        if ((1 & __self.IncludeDataParams) > 0) { 
            // Bit 1 writes one X509IssuerSerial child per list entry, each first given this item's
            // HexSerialNumber setting.
            for (int I = 0; I <= FIssuerSerials.Count - 1; I ++) { 
                (FIssuerSerials[I] as TElXMLIssuerSerial).HexSerialNumber = __self.HexSerialNumber;
                if (Formatter != null) { 
                    Formatter.AppendElement(Result as SBXMLCore.TElXMLDOMElement, FIssuerSerials[I] as TElXMLIssuerSerial, Document);
                } else { 
                    IssuerSerial = (FIssuerSerials[I] as TElXMLIssuerSerial).SaveToXML(Document);
                    Result.AppendChild(IssuerSerial);
                } 
            } 
        } 

        /*! Format subject RDN's here !*/

        if ((4 & __self.IncludeDataParams) > 0) { 
            // Bit 4 turns each RDN back into text with FormatRDN and writes it as an
            // X509SubjectName child.
            for (int I = 0; I <= FSubjectRDNs.Count - 1; I ++) { 
                SubjectRDN = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "X509SubjectName");
                TempStr = __Global.FormatRDN(FSubjectRDNs[I] as SBRDN.TElRelativeDistinguishedName);
                if (Formatter != null) { 
                    Formatter.AppendElementWithText(Result as SBXMLCore.TElXMLDOMElement, SubjectRDN, TempStr, 0);
                } else { 
                    SBXMLUtils.__Global.AddTextToXMLElement(TempStr, SubjectRDN);
                    Result.AppendChild(SubjectRDN);
                } 
            } 
        } 

        /*! Format SKI's here !*/

        if ((2 & __self.IncludeDataParams) > 0) { 
            // Bit 2 writes each stored key identifier as Base64 text.
            for (int I = 0; I <= FSKIs.Count - 1; ++I) { 
                SKI = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "X509SKI");
                TempStr = SBXMLUtils.__Global.ConvertToBase64String(FSKIs[I] as byte[]);
                if (Formatter != null) { 
                    Formatter.AppendElementWithText(Result as SBXMLCore.TElXMLDOMElement, SKI, TempStr, 1);
                } else { 
                    SBXMLUtils.__Global.AddTextToXMLElement(TempStr, SKI);
                    Result.AppendChild(SKI);
                } 
            } 
        } 

        /*! Format certificates here !*/

        if ((8 & __self.IncludeDataParams) > 0) { 
            // Under bit 8, an attached storage supplies every certificate and FCertificate is
            // ignored. Otherwise the single certificate is written, and nothing is written when
            // both are absent.
            if (FCertStorage != null) { 
                for (int I = 0; I <= FCertStorage.Count - 1; ++I) { 
                    Certificate = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "X509Certificate");
                    // CertificateSize bytes of the encoded certificate are copied into a buffer
                    // resized to exactly that length for each certificate before Base64 encoding.
                    SBUtils.__Global.SetLength(ref TempBuffer, FCertStorage[I].CertificateSize);
                    SBUtils.__Global.Move(FCertStorage[I].CertificateBinary, 0, TempBuffer, 0, (int)FCertStorage[I].CertificateSize);
                    TempStr = SBXMLUtils.__Global.ConvertToBase64String(TempBuffer);
                    if (Formatter != null) { 
                        Formatter.AppendElementWithText(Result as SBXMLCore.TElXMLDOMElement, Certificate, TempStr, 1);
                    } else { 
                        SBXMLUtils.__Global.AddTextToXMLElement(TempStr, Certificate);
                        Result.AppendChild(Certificate);
                    } 
                } 
            } else { 
                if (FCertificate != null) { 
                    Certificate = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "X509Certificate");
                    SBUtils.__Global.SetLength(ref TempBuffer, __self.Certificate.CertificateSize);
                    SBUtils.__Global.Move(__self.Certificate.CertificateBinary, 0, TempBuffer, 0, (int)__self.Certificate.CertificateSize);
                    TempStr = SBXMLUtils.__Global.ConvertToBase64String(TempBuffer);
                    if (Formatter != null) { 
                        Formatter.AppendElementWithText(Result as SBXMLCore.TElXMLDOMElement, Certificate, TempStr, 1);
                    } else { 
                        SBXMLUtils.__Global.AddTextToXMLElement(TempStr, Certificate);
                        Result.AppendChild(Certificate);
                    } 
                } 
            } 
        } 

        /*! Format CRL here !*/

        if ((16 & __self.IncludeDataParams) > 0) { 
            // Bit 16 alone is not enough: a null or empty CRL writes no X509CRL element.
            if ((__self.CRLData != null ? __self.CRLData.Length : 0) > 0) { 
                CRL = Document.CreateElementNS("http://www.w3.org/2000/09/xmldsig#", "X509CRL");
                TempStr = SBXMLUtils.__Global.ConvertToBase64String(FCRLData);
                if (Formatter != null) { 
                    Formatter.AppendElementWithText(Result as SBXMLCore.TElXMLDOMElement, CRL, TempStr, 1);
                } else { 
                    SBXMLUtils.__Global.AddTextToXMLElement(TempStr, CRL);
                    Result.AppendChild(CRL);
                } 
            } 
        } 


        return Result;
    } 

    /// <summary>
    /// These counts back the IssuerSerialCount, SubjectRDNCount and SKICount properties and reflect
    /// the lists as last built by LoadFromXML or Update.
    /// </summary>
    protected internal int GetIssuerSerialCount() { 
         int Result;
        Result = FIssuerSerials.Count;
        return Result;
    } 

    protected internal int GetSubjectRDNCount() { 
         int Result;
        Result = FSubjectRDNs.Count;
        return Result;
    } 

    protected internal int GetSKICount() { 
         int Result;
        Result = FSKIs.Count;
        return Result;
    } 

    /// <summary>
    /// The indexed getters accept indexes 0 to count minus 1 and throw EElXMLError naming the index
    /// otherwise; with two issuer/serials, index 2 throws. The objects returned are the stored
    /// ones, not copies.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public SBRDN.TElRelativeDistinguishedName GetIssuerRDNs(int Index) { 
         SBRDN.TElRelativeDistinguishedName Result;

        TElXMLKeyInfoX509Data __self = this;
        if ((Index >= 0) && (Index < __self.IssuerSerialCount)) { 
            Result = (FIssuerSerials[Index] as TElXMLIssuerSerial).IssuerRDN;
        } else { 
            throw new SBXMLDefs.EElXMLError(String.Format("Index out of bounds ({0}).", Index));
        } 


        return Result;
    } 

    [EditorBrowsable(EditorBrowsableState.Never)]
    public byte[] GetSerialNumbers(int Index) { 
         byte[] Result;

        TElXMLKeyInfoX509Data __self = this;
        if ((Index >= 0) && (Index < __self.IssuerSerialCount)) { 
            Result = (FIssuerSerials[Index] as TElXMLIssuerSerial).SerialNumber;
        } else { 
            throw new SBXMLDefs.EElXMLError(String.Format("Index out of bounds ({0}).", Index));
        } 


        return Result;
    } 

    [EditorBrowsable(EditorBrowsableState.Never)]
    public SBRDN.TElRelativeDistinguishedName GetSubjectRDNs(int Index) { 
         SBRDN.TElRelativeDistinguishedName Result;

        TElXMLKeyInfoX509Data __self = this;
        if ((Index >= 0) && (Index < __self.SubjectRDNCount)) { 
            Result = FSubjectRDNs[Index] as SBRDN.TElRelativeDistinguishedName;
        } else { 
            throw new SBXMLDefs.EElXMLError(String.Format("Index out of bounds ({0}).", Index));
        } 


        return Result;
    } 

    [EditorBrowsable(EditorBrowsableState.Never)]
    public byte[] GetSKIs(int Index) { 
         byte[] Result;

        TElXMLKeyInfoX509Data __self = this;
        if ((Index >= 0) && (Index < __self.SKICount)) { 
            Result = FSKIs[Index] as byte[];
        } else { 
            throw new SBXMLDefs.EElXMLError(String.Format("Index out of bounds ({0}).", Index));
        } 


        return Result;
    } 

    /// <summary>
    /// Both constructors start with mask 13 (issuer/serials, subject names and certificates) and
    /// three empty lists.
    /// </summary>
    public TElXMLKeyInfoX509Data(bool OwnResources): base(OwnResources) { 

        FIncludeDataParams = 13;
        FIncludeKeyValue = true;
        FIssuerSerials = new System.Collections.ArrayList();
        FSubjectRDNs = new System.Collections.ArrayList();
        FSKIs = new System.Collections.ArrayList();
        FHexSerialNumber = false;

    } 

    public TElXMLKeyInfoX509Data(bool AOwnResources, SBCryptoProv.TElCustomCryptoProviderManager Manager, SBCryptoProv.TElCustomCryptoProvider Prov): 
        base(AOwnResources, Manager, Prov) { 

        FIncludeDataParams = 13;
        FIncludeKeyValue = true;
        FIssuerSerials = new System.Collections.ArrayList();
        FSubjectRDNs = new System.Collections.ArrayList();
        FSKIs = new System.Collections.ArrayList();
        FHexSerialNumber = false;

    } 

    /// <summary>
    /// Runs once, guarded by FDisposed. The certificate and storage are freed only when
    /// OwnResources is set; the three lists are emptied and freed in every case.
    /// </summary>
    public override void Dispose() { 
        TElXMLKeyInfoX509Data __self = this;
        object TempObject;
        if (!FDisposed) { 
            FDisposed = true;
            {
                if (__self.OwnResources) { 
                    TempObject = FCertificate;
                    SBUtils.__Global.FreeAndNil(ref TempObject);
                    FCertificate = TempObject as SBX509.TElX509Certificate;
                    TempObject = FCertStorage;
                    SBUtils.__Global.FreeAndNil(ref TempObject);
                    FCertStorage = TempObject as SBCustomCertStorage.TElCustomCertStorage;
                } 

                __self.Clear();

                TempObject = FIssuerSerials;
                SBUtils.__Global.FreeAndNil(ref TempObject);
                FIssuerSerials = TempObject as System.Collections.ArrayList;

                TempObject = FSubjectRDNs;
                SBUtils.__Global.FreeAndNil(ref TempObject);
                FSubjectRDNs = TempObject as System.Collections.ArrayList;

                TempObject = FSKIs;
                SBUtils.__Global.FreeAndNil(ref TempObject);
                FSKIs = TempObject as System.Collections.ArrayList;
            }
        } 
    } 

    /// <summary>
    /// Rebuilds the three lists from the attached certificates, discarding whatever LoadFromXML or
    /// earlier calls put there. IncludeDataParams is left unchanged, so SaveToXML still writes only
    /// the kinds whose bits are set.
    /// </summary>
    public void Update() { 
        TElXMLKeyInfoX509Data __self = this;
        __self.Clear();
            if (FCertStorage != null) { 
                // When both are set, the certificate must be one of the stored ones; otherwise
                // EElXMLSecurityError is thrown after the lists have already been cleared.
                if ((FCertificate != null) && (FCertStorage.IndexOf(FCertificate) < 0)) { 
                    throw new SBXMLDefs.EElXMLSecurityError("Signing Certificate not present in the Certificate Storage");
                } 

                // Each stored certificate adds one issuer/serial and one subject name, so those
                // two counts equal the storage count. An SKI is added only when the certificate's
                // extension flags have bit 2 set, so SKICount can be smaller.
                for (int I = 0; I <= FCertStorage.Count - 1; ++I) { 
                    SBXMLSec.TElXMLIssuerSerial IssuerSerial = new SBXMLSec.TElXMLIssuerSerial();
                    IssuerSerial.IssuerRDN.Assign(FCertStorage[I].IssuerRDN);
                    IssuerSerial.SerialNumber = SBUtils.__Global.CloneBuffer(FCertStorage[I].SerialNumber);
                    FIssuerSerials.Add(IssuerSerial);
                    SBRDN.TElRelativeDistinguishedName Buffer = new SBRDN.TElRelativeDistinguishedName();
                    Buffer.Assign(FCertStorage[I].SubjectRDN);
                    FSubjectRDNs.Add(Buffer);
                    if (((SBX509.TSBCertificateExtensionFlag)(2 & FCertStorage[I].Extensions.Included)) > 0) { 
                        FSKIs.Add(FCertStorage[I].Extensions.SubjectKeyIdentifier.KeyIdentifier);
                    } 
                } 
            } else { 
                // Without a storage, the single certificate gives each list at most one entry;
                // with no certificate at all the lists stay empty.
                if (FCertificate != null) { 
                    SBXMLSec.TElXMLIssuerSerial IssuerSerial = new SBXMLSec.TElXMLIssuerSerial();
                    IssuerSerial.IssuerRDN.Assign(__self.Certificate.IssuerRDN);
                    IssuerSerial.SerialNumber = SBUtils.__Global.CloneBuffer(__self.Certificate.SerialNumber);
                    FIssuerSerials.Add(IssuerSerial);
                    SBRDN.TElRelativeDistinguishedName Buffer = new SBRDN.TElRelativeDistinguishedName();
                    Buffer.Assign(__self.Certificate.SubjectRDN);
                    FSubjectRDNs.Add(Buffer);
                    if (((SBX509.TSBCertificateExtensionFlag)(2 & __self.Certificate.Extensions.Included)) > 0) { 
                        FSKIs.Add(__self.Certificate.Extensions.SubjectKeyIdentifier.KeyIdentifier);
                    } 
                } 

            } 
    
    } 

    public override TElXMLKeyInfoData.MetaClass GetMetaClass() {
        return TElXMLKeyInfoX509Data.MetaClass.Instance;
    }

    public short IncludeDataParams { 
        get { 
            return FIncludeDataParams;
        } 
        set { 
            FIncludeDataParams = value;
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

    /// <summary>
    /// Assigning only replaces the reference: the lists change only when Update runs, and the
    /// previous certificate is not freed here.
    /// </summary>
    public SBX509.TElX509Certificate Certificate { 
        get { 
            return FCertificate;
        } 
        set { 
            FCertificate = value;
        } 
    } 

    /// <summary>
    /// As with Certificate, assignment neither rebuilds the lists nor frees a previous storage.
    /// </summary>
    public SBCustomCertStorage.TElCustomCertStorage CertStorage { 
        get { 
            return FCertStorage;
        } 
        set { 
            FCertStorage = value;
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

    public int IssuerSerialCount { 
        get { 
            TElXMLKeyInfoX509Data __self = this;
            int result = __self.GetIssuerSerialCount();
            return result;
        } 
    } 

    public int SubjectRDNCount { 
        get { 
            TElXMLKeyInfoX509Data __self = this;
            int result = __self.GetSubjectRDNCount();
            return result;
        } 
    } 

    public int SKICount { 
        get { 
            TElXMLKeyInfoX509Data __self = this;
            int result = __self.GetSKICount();
            return result;
        } 
    } 

    /// <summary>
    /// The indexer, published under the name IssuerRDNs, returns the issuer name of the
    /// issuer/serial entry at Index.
    /// </summary>
    [System.Runtime.CompilerServices.IndexerName("IssuerRDNs")]
    public SBRDN.TElRelativeDistinguishedName this[ int Index ] { 
        get { 
            TElXMLKeyInfoX509Data __self = this;
            SBRDN.TElRelativeDistinguishedName result = __self.GetIssuerRDNs(Index);
            return result;
        } 
    } 

    public byte[] get_SerialNumbers( int Index ) { 
            TElXMLKeyInfoX509Data __self = this;
            byte[] result = __self.GetSerialNumbers(Index);
            return result;
    } 

    public SBRDN.TElRelativeDistinguishedName get_SubjectRDNs( int Index ) { 
            TElXMLKeyInfoX509Data __self = this;
            SBRDN.TElRelativeDistinguishedName result = __self.GetSubjectRDNs(Index);
            return result;
    } 

    public byte[] get_SKIs( int Index ) { 
            TElXMLKeyInfoX509Data __self = this;
            byte[] result = __self.GetSKIs(Index);
            return result;
    } 

    /// <summary>
    /// Read-only; only an X509CRL element read by LoadFromXML fills it.
    /// </summary>
    public byte[] CRLData { 
        get { 
            return FCRLData;
        } 
    } 



    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class MetaClass : SBXMLSec.TElXMLKeyInfoAsymmetricData.MetaClass
    {
        protected internal MetaClass(){}
        internal static readonly TElXMLKeyInfoX509Data.MetaClass instance = new TElXMLKeyInfoX509Data.MetaClass();
        public static TElXMLKeyInfoX509Data.MetaClass Instance { get { return instance; } }
        public override Type ActualType { get { return typeof(TElXMLKeyInfoX509Data); } }
        public override object @new( bool AOwnResources,TElCustomCryptoProviderManager Manager,TElCustomCryptoProvider Prov ) { return new TElXMLKeyInfoX509Data(AOwnResources,Manager,Prov); }
        public override object @new( bool OwnResources ) { return new TElXMLKeyInfoX509Data(OwnResources); }
    }
} // SBXMLSec
} // namespace
