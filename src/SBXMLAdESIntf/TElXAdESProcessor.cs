/*
 * Builds the shared XAdES machinery that runs once a core XML signature exists: it appends
 * unsigned signature properties under QualifyingProperties and validates certificate chains while
 * collecting the revocation data the validator used. Those properties are timestamps,
 * counter-signatures, certificate and revocation references and values, and timestamp validation
 * data. The per-property Add methods follow one path: a form check against FXAdESForm,
 * EnsureUnsignedSignatureProperties to create the containers, AppendUnsignedSignatureProperty to
 * write the element, then ReloadUnsignedSignatureProperties to reparse and refresh form and
 * version. Validation goes through ValidateCertificateAndCollectRevocationInfo, which feeds the
 * validator from a lazily filled PKI cache and adds back what it used. Anything not found locally
 * is requested through the retrieve and certificate-needed events, checked against its reference
 * and kept in that cache.
 */
namespace SBXMLAdESIntf {
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Threading;
    using SBTSPClient;
    using SBXMLAdES;
    using SBCustomCertStorage;
    using SBX509;
    using SBCertValidator;
    using SBXMLSec;
    using SBXMLSig;
    using SBXMLCore;
    using SBUtils;
    using SBCryptoProv;
    using SBXMLDefs;
    using SBXMLUtils;
    using SBOCSPClient;
    using SBCRL;
    using SBCRLStorage;
    using static SBUtils.__Global;
    using static SBXMLSec.__Global;

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto,CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.ComponentModel.ToolboxItem(false)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class TElXAdESProcessor : TSBComponentBase {
        /// <summary>
        /// Guards Dispose so the cache containers are released once even if Dispose is called
        /// again.
        /// </summary>
        private bool FDisposed = false;

        protected int FIncluded;
        protected TElXMLSignaturePolicyId FPolicyId;
        protected TElXMLSignatureProductionPlace FProductionPlace;
        /// <summary>
        /// CertifiedRoles of the signer role drive the attribute branches of AddValidationDataRefs
        /// and AddValidationDataValues and are copied into the storage by ExtractAllCertificates.
        /// </summary>
        protected TElXMLSignerRole FSignerRole;
        protected DateTime FSigningTime;
        /// <summary>
        /// Optional explicit signing chain; when it holds at least one certificate and one chain,
        /// GetSignerCertificate returns from it directly, and ExtractAllCertificates exports all of
        /// it into the target storage.
        /// </summary>
        protected TElCustomCertStorage FSigningCertificates;
        /// <summary>
        /// Parsed QualifyingProperties; its XMLElement anchors every unsigned property written
        /// here, and its UnsignedSignatureProperties are reparsed after each write.
        /// </summary>
        protected TElXMLQualifyingProperties FQualifyingProperties;
        protected TElXMLQualifyingPropertiesReferenceList FQualifyingPropertiesReferences;
        /// <summary>
        /// Current XAdES form as a TSBXAdESForm number; the Add methods compare it with thresholds
        /// such as xfC, xfX1 and xfX2 and refuse to add a property of a lower form, so the numeric
        /// order of that enum matters.
        /// </summary>
        protected Int16 FXAdESForm;
        /// <summary>
        /// Current XAdES version as a TSBXAdESVersion number; it is compared with &lt;, &gt;= and
        /// == in several places, so the enum's numeric order must follow version order.
        /// ReloadUnsignedSignatureProperties and the timestamp-validation-data writer can raise it
        /// from xv1_3 to xv1_4_1.
        /// </summary>
        protected Int16 FXAdESVersion;
        /// <summary>
        /// GetUnsignedObjectsForTimestamping places these two elements ahead of the unsigned
        /// properties in an archive node set; the parent of FSignatureValueElement is also the
        /// search root when a counter-signature reference is resolved by Id.
        /// </summary>
        protected TElXMLDOMElement FSignedInfoElement;
        protected TElXMLDOMElement FSignatureValueElement;
        /// <summary>
        /// For versions after 1.1.1 its element is covered by archive timestamps, and it is the
        /// fallback certificate source in GetSignerCertificate.
        /// </summary>
        protected TElXMLKeyInfo FKeyInfo;
        /// <summary>
        /// References of the main signature; archive timestamps cover each of them, and
        /// GetUnsignedObjectsForTimestamping uses them to tell which Object elements are already
        /// referenced.
        /// </summary>
        protected TElXMLReferenceList FReferences;
        /// <summary>
        /// Typed as object; it is read only when it holds a TElXMLObjectList.
        /// </summary>
        protected object FObjects;
        /// <summary>
        /// Delay in seconds used by AllowGracePeriod; zero means no wait.
        /// </summary>
        protected Int32 FGracePeriod;

        /// <summary>
        /// Copied to the OfflineMode of a validator created internally; a caller-supplied
        /// CertificateValidator does not receive it.
        /// </summary>
        protected Boolean FOfflineMode;
        /// <summary>
        /// Extra trusted certificates added to the validator on every validation, whether internal
        /// or supplied.
        /// </summary>
        protected TElCustomCertStorage FTrustedCertificates;
        /// <summary>
        /// Signer certificate remembered by GetSignerCertificate on its reference-lookup path;
        /// cleared by ClearPKICache.
        /// </summary>
        protected TElX509Certificate FCachedSignerCertificate;
        /// <summary>
        /// PKI cache of certificates, CRLs and OCSP responses, filled from the signature by
        /// LoadPKICache and extended by validation and by the retrieve and needed events. The OCSP
        /// list holds TElOCSPResponse copies that ClearPKICache disposes.
        /// </summary>
        protected TElMemoryCertStorage FCachedCertificates;
        protected TElMemoryCRLStorage FCachedCRLs;
        protected ArrayList FCachedOCSPResponses;
        /// <summary>
        /// Set before the cache is filled so nested LoadPKICache calls made during extraction
        /// return at once; ClearPKICache resets it.
        /// </summary>
        protected Boolean FCacheLoaded;
        /// <summary>
        /// Validation time; the FromOADate(0) value set by the constructor means validate at the
        /// current UTC time.
        /// </summary>
        protected DateTime FValidationMoment;
        /// <summary>
        /// Passed to Validate as its complete-chain flag.
        /// </summary>
        protected Boolean FForceCompleteChainValidation;
        /// <summary>
        /// When true, a non-valid chain does not stop the Add methods, exceptions from Validate are
        /// swallowed, and an internally created validator is relaxed.
        /// </summary>
        protected Boolean FIgnoreChainValidationErrors;
        /// <summary>
        /// Optional caller-supplied validator; when set it is used without reconfiguration and
        /// never freed here, and the per-call Certs, CRLs and OCSP lists are not added to it.
        /// </summary>
        protected TElX509CertificateValidator FCertificateValidator;
        /// <summary>
        /// Multicast handlers behind the public events; the Do methods call them only when they are
        /// non-null.
        /// </summary>
        protected TSBXAdESBeforeSaveUnsignedPropertyEvent FOnBeforeSaveUnsignedProperty;
        protected TSBXAdESBeforeCertificateValidateEvent FOnBeforeCertificateValidate;
        protected TSBXAdESCertificateNeededEvent FOnCertificateNeeded;
        protected TSBXAdESStoreCertificateEvent FOnStoreCertificate;
        protected TSBXAdESStoreCRLEvent FOnStoreCRL;
        protected TSBXAdESStoreOCSPResponseEvent FOnStoreOCSPResponse;
        protected TSBXAdESRetrieveCertificateEvent FOnRetrieveCertificate;
        protected TSBXAdESRetrieveCRLEvent FOnRetrieveCRL;
        protected TSBXAdESRetrieveOCSPResponseEvent FOnRetrieveOCSPResponse;
        /// <summary>
        /// Passed to every timestamp object created in AddUnsignedPropertiesTimestamp.
        /// </summary>
        protected TElCustomCryptoProviderManager FCryptoProviderManager;

        /// <summary>
        /// The single-argument overloads further down call these with a null Formatter.
        /// </summary>
        public abstract int AddSignatureTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter);
        public abstract int AddRefsOnlyTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter);
        public abstract int AddSigAndRefsTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter);
        public abstract int AddArchiveTimestamp(TElCustomTSPClient ATSPClient, TElXMLCustomFormatter Formatter);

        /// <summary>
        /// Builds the node set a timestamp covers from the TimestampID bit flags: bit 1 adds the
        /// SignatureValue, bit 2 the certificate and revocation references, bit 4
        /// counter-signatures, the other timestamps and the certificate and revocation values, and
        /// bit 32 with v1.4.1 the timestamp validation data and v1.4.1 archive timestamps. When
        /// bits 1, 2 and 4 are all set, the signed parts are put in front. The returned set is
        /// created here and must be freed by the caller.
        /// </summary>
        protected TElXMLNodeSet GetUnsignedObjectsForTimestamping(
            TElXMLUnsignedSignatureProperties UnsignedSigProp,
            TElXMLGenericTimestamp Timestamp,
            int TimestampID)
        {
            TElXMLNodeSet UnsignedElements;
            ArrayList Elements;
            int i, j, n;
            TElXMLDOMElement Element;
            int TimestampPosition;

            // Only unsigned elements whose RelativeIndex is below the given timestamp's are taken;
            // with no timestamp the limit is Int32.MaxValue, so every present element qualifies.
            // For example, a timestamp at index 3 takes elements at 0 to 2 but not one at 5.
            if ((Timestamp != null) && (Timestamp.XMLElement != null)) {
                TimestampPosition = Timestamp.XMLElement.RelativeIndex;
            } else {
                TimestampPosition = Int32.MaxValue;
            }
            Elements = new ArrayList();

            // Signature timestamps are added only when bit 1 is combined with another bit: ID 1
            // alone (SignatureTimeStamp) leaves them out, while ID 3 (SigAndRefsTimeStamp) or 7
            // includes them.
            if ( ((TimestampID & 1) > 0 ) && (TimestampID > 1))
            {
            	n = UnsignedSigProp.SignatureTimestamps.Count - 1;
                for (i = 0; i <= n; ++i)
                {
            		Element = UnsignedSigProp.SignatureTimestamps[i].XMLElement;
            		if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
                        Elements.Add(Element);
                    }
                }
            }
                
            if (TimestampID > 1)
            {
            	// Bit 2 adds CompleteCertificateRefs and CompleteRevocationRefs, and for versions
            	// other than 1.1.1 the attribute counterparts too; a property whose XMLElement is
            	// null is absent from the document and skipped.
            	if ((TimestampID & 2) > 0)
            	{
	            	Element = UnsignedSigProp.CompleteCertificateRefs.XMLElement;
	            	if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
	                    Elements.Add(Element);
                    }
	            	Element = UnsignedSigProp.CompleteRevocationRefs.XMLElement;
	            	if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
                        Elements.Add(Element);
                    }
                    if (FXAdESVersion != (Int16) TSBXAdESVersion.xv1_1_1) {
    	            	Element = UnsignedSigProp.AttributeCertificateRefs.XMLElement;
    	            	if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
		                    Elements.Add(Element);
                        }
    		           	Element = UnsignedSigProp.AttributeRevocationRefs.XMLElement;
    	            	if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
	                        Elements.Add(Element);
                        }
	            	}
	            }
            }

            // Bit 4 is the archive case: every other unsigned property already present is covered,
            // earlier archive timestamps included, so a newer archive timestamp also covers the
            // older ones.
            if ((TimestampID & 4) > 0)
            {
                n = UnsignedSigProp.CounterSignatures.Count - 1;
                for (i = 0; i <= n; ++i)
                {
                    Element = UnsignedSigProp.CounterSignatures[i].XMLElement;
                    if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
                        Elements.Add(Element);
                    }
                }
                n = UnsignedSigProp.SigAndRefsTimestamps.Count - 1;
                for (i = 0; i <= n; ++i)
                {
                    Element = UnsignedSigProp.SigAndRefsTimestamps[i].XMLElement;
                    if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
                        Elements.Add(Element);
                    }
                }
                n = UnsignedSigProp.RefsOnlyTimestamps.Count - 1;
                for (i = 0; i <= n; ++i)
                {
                    Element = UnsignedSigProp.RefsOnlyTimestamps[i].XMLElement;
                    if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
                        Elements.Add(Element);
                    }
                }
                Element = UnsignedSigProp.CertificateValues.XMLElement;
                if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
                    Elements.Add(Element);
                }
                Element = UnsignedSigProp.RevocationValues.XMLElement;
                if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
                    Elements.Add(Element);
                }
                // Attribute-authority certificate values and attribute revocation values are read
                // only for versions 1.3 and 1.4.1.
                if ((FXAdESVersion == (Int16) TSBXAdESVersion.xv1_3) || (FXAdESVersion == (Int16) TSBXAdESVersion.xv1_4_1)) {
                    Element = UnsignedSigProp.AttrAuthoritiesCertValues.XMLElement;
                    if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
                        Elements.Add(Element);
                    }
                    Element = UnsignedSigProp.AttributeRevocationValues.XMLElement;
                    if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
                        Elements.Add(Element);
                    }
                }
                n = UnsignedSigProp.ArchiveTimestamps.Count - 1;
                for (i = 0; i <= n; ++i)
                {
                    Element = UnsignedSigProp.ArchiveTimestamps[i].XMLElement;
                    if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
                        Elements.Add(Element);
                    }
                }
                // Bit 32 is added by AddUnsignedPropertiesTimestamp only for a v1.4.1 archive
                // timestamp; it pulls in the TimeStampValidationData elements and the v1.4.1
                // archive timestamps.
                if ((FXAdESVersion == (Int16) TSBXAdESVersion.xv1_4_1) && ((TimestampID & 32) > 0))
                {
                     n = UnsignedSigProp.TimeStampValidationDataList.Count - 1;
                     for (i = 0; i <= n; ++i)
                     {
                        Element = UnsignedSigProp.TimeStampValidationDataList[i].XMLElement;
                        if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
                            Elements.Add(Element);
                        }
                     }
                     n = UnsignedSigProp.ArchiveTimestampsV141.Count - 1;
                     for (i = 0; i <= n; ++i)
                     {
                         Element = UnsignedSigProp.ArchiveTimestampsV141[i].XMLElement;
                         if ((Element != null) && (Element.RelativeIndex < TimestampPosition)) {
                             Elements.Add(Element);
                         }
                     }
                }
            }

            // Elements were gathered property by property, so sorting by RelativeIndex restores
            // document order; elements found at indexes 4, 1, 3 come out as 1, 3, 4.
            Elements.Sort(new TXMLElementSortByRelativeIndex());
            UnsignedElements = new TElXMLNodeSet(false);

            n = Elements.Count - 1;
            for (i = 0; i <= n; ++i) {
                UnsignedElements.Add(Elements[i] as TElXMLDOMElement);
            }
            // The temporary list is freed; the node set keeps its own references to the elements.
            object tmElements = Elements;
            FreeAndNil(ref tmElements);
            Elements = tmElements as ArrayList;

            // For an archive timestamp (bits 1, 2 and 4 all set) the signed parts are inserted
            // ahead of the sorted unsigned elements.
            if ((TimestampID & (1 | 2 | 4)) == (1 | 2 | 4))
            {
                UnsignedElements.Insert(0, FSignedInfoElement);

                // Each Insert at position 1 pushes earlier inserts back, so for v1.1.1 the final
                // order is SignedInfo, SignedSignatureProperties, SignedDataObjectProperties,
                // SignatureValue, then the unsigned elements; a missing signed-property element is
                // left out.
                if (FXAdESVersion == (Int16) TSBXAdESVersion.xv1_1_1)
                {
                    UnsignedElements.Insert(1, FSignatureValueElement);
                    if (FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement != null) {
                        UnsignedElements.Insert(1, FQualifyingProperties.SignedProperties.SignedDataObjectProperties.XMLElement);
                    }
                    if (FQualifyingProperties.SignedProperties.SignedSignatureProperties.XMLElement != null) {
                        UnsignedElements.Insert(1, FQualifyingProperties.SignedProperties.SignedSignatureProperties.XMLElement);
                    }
                }
                else
                {
                    // For later versions the set starts with SignedInfo, SignatureValue and
                    // KeyInfo (when present), continues with the sorted unsigned elements, and
                    // selected Object elements are appended at the end.
                    UnsignedElements.Insert(1, FSignatureValueElement);
                    if ((FKeyInfo != null) && (FKeyInfo.XMLElement != null)) {
                        UnsignedElements.Insert(2, FKeyInfo.XMLElement);
                    }

                    TElXMLObjectList ObjectList = null;
                    if (FObjects is TElXMLObjectList) {
                        ObjectList = (TElXMLObjectList) FObjects;
                    }
                    n = ObjectList.Count - 1;
                    for (i = 0; i <= n; ++i)
                    {
                        // The Object whose element is the parent of QualifyingProperties is never
                        // appended.
                        if (ReferenceEquals(FQualifyingProperties.XMLElement.ParentNode, ObjectList.get_ObjectsDefault(i).XMLElement)) {
                            continue;
                        }
                        // With the v1.4.1 bit 32 every other Object is appended; otherwise an
                        // Object is appended only when no signature reference points at it, either
                        // by node identity or by a URI equal to "#" plus its Id. For example, an
                        // Object with Id "o1" referenced as "#o1" is left out.
                        if ((FXAdESVersion == (Int16) TSBXAdESVersion.xv1_4_1) && ((TimestampID & 32) > 0))
                        {
                            UnsignedElements.Add(ObjectList.get_ObjectsDefault(i).XMLElement);
                        }
                        else
                        {
                            bool FoundRef = false;
                            int j2 = FReferences.Count - 1;
                            for (j = 0; j <= j2; ++j)
                            {
                                if (ReferenceEquals(FReferences.get_ReferenceDefault(j).URINode, ObjectList.get_ObjectsDefault(i).XMLElement) ||
                                    ((!String.IsNullOrEmpty(ObjectList.get_ObjectsDefault(i).ID)) &&
                                    (FReferences.get_ReferenceDefault(j).URI == "#" + ObjectList.get_ObjectsDefault(i).ID)))
                                {
                                    FoundRef = true;
                                    break;
                                }
                            }
                            if (!FoundRef) {
                                UnsignedElements.Add(ObjectList.get_ObjectsDefault(i).XMLElement);
                            }
                        }
                    }
                }
            } else
            {
                // Outside the full archive combination, bit 1 puts the SignatureValue first; ID 2
                // (RefsOnlyTimeStamp) carries no SignatureValue at all.
                if ((TimestampID & 1) > 0) {
                    UnsignedElements.Insert(0, FSignatureValueElement);
                }
            }

            return UnsignedElements;
        }

        /// <summary>
        /// Requests a timestamp from ATSPClient over the node set chosen by TimestampID and, when
        /// the timestamp call returns zero, appends it to the unsigned signature properties and
        /// reparses them. The object is built per version: TElXMLTimestamp with HashDataInfo
        /// entries for v1.1.1, TElXMLTimestamp_v1_2_2 with Include entries for v1.2.2,
        /// TElXMLGenericTimestamp for v1.3 and v1.4.1. A nonzero result is returned unchanged and
        /// the timestamp is not appended.
        /// </summary>
        protected int AddUnsignedPropertiesTimestamp(
            TElCustomTSPClient ATSPClient,
            int TimestampID,
            TElXMLCustomFormatter Formatter)
        {
            String TimestampType = null;
            TElXMLTimestamp Timestamp;
            TElXMLTimestamp_v1_2_2 Timestamp122;
            TElXMLInclude Include;
            TElXMLHashDataInfo HashData;
            TElXMLGenericTimestamp GenTimestamp;
            int RetVal, i, n;
            TElXMLDOMElement Element;
            TElXMLNodeSet ElementsToTimestamp;
            RetVal = 0;

            // Creates the unsigned containers first, so the collection read by
            // GetUnsignedObjectsForTimestamping exists; throws if there are no
            // QualifyingProperties.
            EnsureUnsignedSignatureProperties(Formatter);

            // in XAdES v1.4.1 the archive timestamp also covers the timestamp validation data and all objects
            if ((FXAdESVersion == (Int16) TSBXAdESVersion.xv1_4_1) && (TimestampID == (1 | 2 | 4)))
            {
                // ID 7 becomes 39 (1|2|4|32), which the switch below still names ArchiveTimeStamp.
                TimestampID = 1 | 2 | 4 | 32;
            }

            // The limit timestamp is null, so every unsigned element already present is eligible.
            ElementsToTimestamp = GetUnsignedObjectsForTimestamping(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties, null, TimestampID);
            // An ID other than the five listed leaves TimestampType null.
            switch (TimestampID)
            {
            	case 1:
            		TimestampType = "SignatureTimeStamp";
            		break;
            	case 2:
            		TimestampType = "RefsOnlyTimeStamp";
            		break;
            	case 1 | 2:
            		TimestampType = "SigAndRefsTimeStamp";
            		break;
            	case 1 | 2 | 4:
            		TimestampType = "ArchiveTimeStamp";
            		break;
                case 1 | 2 | 4 | 32:
                    TimestampType = "ArchiveTimeStamp";
                    break;
            }
            try
            {
	            switch (FXAdESVersion)
	            {
	            	case (Int16) TSBXAdESVersion.xv1_1_1:
                    {
                        Timestamp = new TElXMLTimestamp(FXAdESVersion, TimestampType);
                        try
                        {
                            // Only the archive ID (7; bit 32 is never set for v1.1.1) adds one
                            // HashDataInfo per signature reference, with the reference's
                            // transforms cloned into the XAdES namespace and its URI, URIData and
                            // URINode, before the unsigned elements.
                            if (TimestampID == (1 | 2 | 4))
                            {
                            	n = FReferences.Count - 1;
                                for (i = 0; i <= n; ++i) {
                                    HashData = new TElXMLHashDataInfo(FXAdESVersion);
                                    HashData.TransformChain = FReferences.get_ReferenceDefault(i).TransformChain.CloneTransforms(SBXMLAdES.__Global.GetXAdESNamespaceURI(FXAdESVersion));
                                    HashData.URI = FReferences.get_ReferenceDefault(i).URI;
                                    HashData.URIData = FReferences.get_ReferenceDefault(i).URIData;
                                    HashData.URINode = FReferences.get_ReferenceDefault(i).URINode;
                                    Timestamp.HashDataInfos.Add(HashData);
                                }
                            }

                        	n = ElementsToTimestamp.Count - 1;
                            for (i = 0; i <= n; ++i)
                            {
                                HashData = new TElXMLHashDataInfo(FXAdESVersion);
                                Element = ElementsToTimestamp[i] as TElXMLDOMElement;
                                // Elements are addressed as "#Id", so an element without an Id
                                // attribute is given one from SBRndGenerate(Int32.MaxValue) before
                                // the URI is built; this writes the attribute into the document.
                                if (String.IsNullOrEmpty(Element["Id"])) {
                                	Element["Id"] = IntToStr((int) SBRndGenerate(Int32.MaxValue));
                                }
                                HashData.URI = "#" + Element["Id"];
                                HashData.URINode = Element;
                                Timestamp.HashDataInfos.Add(HashData);
                            }
                            // Zero from this call means success and is the only case in which the
                            // timestamp is appended.
                            RetVal = Timestamp.Timestamp(
                                ATSPClient,
                                FCryptoProviderManager,
                                null);
                            if (RetVal == 0) {
                              AppendUnsignedSignatureProperty(Timestamp, Formatter);
                            }
                        } finally
                        {
                          // The local object is freed on every outcome; on success its content has
                          // already been written into the document by
                          // AppendUnsignedSignatureProperty.
                          object tmTimestamp = Timestamp;
                          FreeAndNil(ref tmTimestamp);
                          Timestamp = tmTimestamp as TElXMLTimestamp;
                        }
	            		break;
                    }
	            	case (Int16) TSBXAdESVersion.xv1_2_2:
                    {
                        Timestamp122 = new TElXMLTimestamp_v1_2_2(FXAdESVersion, TimestampType);
                        try
                        {
                            // For v1.2.2 the archive case includes each reference as an Include
                            // with ReferencedData set, URI "#" plus the reference Id, and the
                            // reference object itself attached.
                            if (TimestampID == (1 | 2 | 4))
                            {
                            	n = FReferences.Count - 1;
                                for (i = 0; i <= n; ++i) {
                                    Include = new TElXMLInclude(FXAdESVersion);
                                    Include.ReferencedData = true;
                                    Include.URI = "#" + FReferences.get_ReferenceDefault(i).ID;
                                    Include.URIReference = FReferences.get_ReferenceDefault(i);
                                    Timestamp122.Includes.Add(Include);
                                }
                            }

                        	n = ElementsToTimestamp.Count - 1;
                            for (i = 0; i <= n; ++i)
                            {
                                Include = new TElXMLInclude(FXAdESVersion);
                                Element = ElementsToTimestamp[i] as TElXMLDOMElement;
                                if (String.IsNullOrEmpty(Element["Id"])) {
                                	Element["Id"] = IntToStr((int) SBRndGenerate(Int32.MaxValue));
                                }
                                Include.URI = "#" + Element["Id"];
                                Include.URINode = Element;
                                Timestamp122.Includes.Add(Include);
                            }
                            RetVal = Timestamp122.Timestamp(
                                ATSPClient,
                                FCryptoProviderManager,
                                null);
                            if (RetVal == 0) {
                              AppendUnsignedSignatureProperty(Timestamp122, Formatter);
                            }
                        } finally
                        {
                          object tm122 = Timestamp122;
                          FreeAndNil(ref tm122);
                          Timestamp122 = tm122 as TElXMLTimestamp_v1_2_2;
                        }
	            		break;
                    }
                    case (Int16) TSBXAdESVersion.xv1_3:
                    case (Int16) TSBXAdESVersion.xv1_4_1:
                    {
                        // The three-argument constructor with true is used only for a v1.4.1
                        // timestamp carrying bits 1, 2 and 4, that is, the archive ID after
                        // promotion to 39.
                        if (FXAdESVersion == (Int16) TSBXAdESVersion.xv1_4_1 && (TimestampID & (1 | 2 | 4)) == (1 | 2 | 4)) {
                        	GenTimestamp = new TElXMLGenericTimestamp((Int16) TSBXAdESVersion.xv1_4_1, TimestampType, true);
                        }
                        else {
                        	GenTimestamp = new TElXMLGenericTimestamp(FXAdESVersion, TimestampType);
                        }
                        try
                        {
                            // The generic timestamp receives the provider manager and the TSP
                            // client as properties instead of call arguments.
                            GenTimestamp.CryptoProviderManager = FCryptoProviderManager;
                            GenTimestamp.TSPClients.Add(ATSPClient);

                            // The mask test matches both 7 and 39; the references are added ahead
                            // of the node-set elements.
                            if ((TimestampID & (1 | 2 | 4)) == (1 | 2 | 4))
                            {
                            	n = FReferences.Count - 1;
                                for (i = 0; i <= n; ++i) {
                                    GenTimestamp.AddTimestampData(FReferences.get_ReferenceDefault(i));
                                }
                            }

                        	n = ElementsToTimestamp.Count - 1;
                            for (i = 0; i <= n; ++i) {
                                GenTimestamp.AddTimestampData(ElementsToTimestamp[i]);
                            }
                            RetVal = GenTimestamp.Timestamp();
                            if (RetVal == 0) {
                              AppendUnsignedSignatureProperty(GenTimestamp, Formatter);
                            }
                        } finally
                        {
                          object tmGenTimestamp = GenTimestamp;
                          FreeAndNil(ref tmGenTimestamp);
                          GenTimestamp = tmGenTimestamp as TElXMLGenericTimestamp;
                        }
	            		break;
                    }
	            }
            } finally
            {
              // The node set is freed whatever the version branch did, also when the timestamp
              // call throws.
              object tmElementsToTimestamp = ElementsToTimestamp;
              FreeAndNil(ref tmElementsToTimestamp);
              ElementsToTimestamp = tmElementsToTimestamp as TElXMLNodeSet;
            }
            // Reparsing after success refreshes FXAdESForm and FXAdESVersion from the newly
            // written element.
            if (RetVal == 0) {
                ReloadUnsignedSignatureProperties();
            }
            return RetVal;
        }

        /// <summary>
        /// Fills the PKI cache once from the certificates, CRLs and OCSP responses found in or
        /// referenced by the signature.
        /// </summary>
        protected void LoadPKICache() {
            if (FCacheLoaded) {
                return;
            }
            // The flag is set before extraction because resolving references calls
            // DoRetrieveCertificate, DoRetrieveCRL and DoRetrieveOCSPResponse, which call
            // LoadPKICache again; with the flag already set those nested calls return at once
            // instead of recursing.
            FCacheLoaded = true;

            ExtractAllCertificates(FCachedCertificates);
            ExtractAllCRLs(FCachedCRLs);
            ExtractAllOCSPResponses(FCachedOCSPResponses);
        }

        /// <summary>
        /// Validates the signing certificate of every timestamp in TSPInfos and writes one
        /// TimeStampValidationData element, under URI, with the certificates and revocation data
        /// gathered. A null list returns xsvInvalid; an empty list returns xsvValid and writes
        /// nothing, because the writer returns on empty input.
        /// </summary>
        protected TSBXAdESValidity AddTimestampValidationData(ArrayList TSPInfos, String URI, TElXMLCustomFormatter Formatter) {
            TElMemoryCertStorage Certs;
            TElMemoryCRLStorage CRLs;
            ArrayList OCSPResponses;
            TSBXAdESValidity RetVal;
            TSBXAdESValidity ChainResult;
            int i, j;
            TElClientTSPInfo TSPInfo;
            RetVal = TSBXAdESValidity.xsvInvalid;

            if (TSPInfos == null) {
                return RetVal;
            }
            RetVal = TSBXAdESValidity.xsvValid;
            // The cache is loaded first so validation can draw on data already in the signature.
            LoadPKICache();

            Certs = new TElMemoryCertStorage(null);
            CRLs = new TElMemoryCRLStorage();
            OCSPResponses = new ArrayList();
            try
            {
                int i2 = TSPInfos.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    TSPInfo = (TElClientTSPInfo) TSPInfos[i];
                    // Certificates carried in the timestamp token are offered to the validator,
                    // without duplicates.
                    for (j = 0; j <= TSPInfo.Certificates.Count - 1; ++j)
                    {
                        if (Certs.IndexOf(TSPInfo.Certificates[j]) < 0) {
                            Certs.Add(TSPInfo.Certificates[j], true);
                        }
                    }
                    ChainResult = ValidateCertificateAndCollectRevocationInfo(
                        TSPInfo.GetSignerCertificate(),
                        Certs,
                        CRLs,
                        OCSPResponses);
                    // Results combine with Invalid outranking Incomplete and Incomplete outranking
                    // Valid: Valid then Incomplete gives Incomplete, any Invalid gives Invalid,
                    // and a later Incomplete does not lower an earlier Invalid. Results Valid,
                    // Incomplete, Invalid end as Invalid.
                    if ((ChainResult == TSBXAdESValidity.xsvIncomplete) && (RetVal == TSBXAdESValidity.xsvValid))
                    {
                        RetVal = TSBXAdESValidity.xsvIncomplete;
                    }
                    else if (ChainResult == TSBXAdESValidity.xsvInvalid) {
                        RetVal = TSBXAdESValidity.xsvInvalid;
                    }
                    // Unless IgnoreChainValidationErrors is set, the first non-valid result
                    // returns at once and no validation data is written; the finally block still
                    // frees the collections.
                    if ((RetVal != TSBXAdESValidity.xsvValid) && (!FIgnoreChainValidationErrors)) {
                        return RetVal;
                    }
                    // The TSA signer certificate is taken out of the collected set before it is
                    // written.
                    j = Certs.IndexOf(TSPInfo.GetSignerCertificate());
                    if (j >= 0) {
                        Certs.Remove(j);
                    }
                }
                AddTimestampValidationData(Certs, CRLs, OCSPResponses, URI, Formatter);
            }
            finally
            {
                // The OCSP responses in this list are copies made by
                // ValidateCertificateAndCollectRevocationInfo, so they are disposed before the
                // list is freed.
                int i3 = OCSPResponses.Count - 1;
                for (i = 0; i <= i3; ++i) {
                    (OCSPResponses[i] as TElOCSPResponse).Dispose();
                }
                object tmOCSPResponses = OCSPResponses;
                FreeAndNil(ref tmOCSPResponses);
                OCSPResponses = tmOCSPResponses as ArrayList;
                object tmCRLs = CRLs;
                FreeAndNil(ref tmCRLs);
                CRLs = tmCRLs as TElMemoryCRLStorage;
                object tmCerts = Certs;
                FreeAndNil(ref tmCerts);
                Certs = tmCerts as TElMemoryCertStorage;
            }
            return RetVal;
        }

        /// <summary>
        /// Appends the TSP info objects of every timestamp in Timestamps to TSPInfos; a null list
        /// adds nothing. In this class the caller disposes the collected infos.
        /// </summary>
        protected void LoadTimestampInfos(ArrayList TSPInfos, TElXMLCustomTimestampList Timestamps)
        {
        	TElXMLGenericTimestampList GenTimestampList;
            int i, j;
            if (Timestamps == null) {
                return;
            }
            int i2 = Timestamps.Count - 1;
            for (i = 0; i <= i2; ++i)
            {
                // A generic timestamp can carry several infos, read by index; any other kind
                // yields one info per timestamp.
                if (Timestamps is TElXMLGenericTimestampList)
                {
                    GenTimestampList = (TElXMLGenericTimestampList) Timestamps;
                    int j2 = GenTimestampList[i].TimestampInfoCount - 1;
                    for (j = 0; j <= j2; ++j) {
                        TSPInfos.Add(GenTimestampList[i].GetTimestampInfo(j));
                    }
                } else
                {
                    TSPInfos.Add(Timestamps[i].GetTimestampInfo());
                }
            }
        }

        /// <summary>
        /// Writes Element as the last child of UnsignedSignatureProperties, after
        /// OnBeforeSaveUnsignedProperty has had a chance to change it.
        /// </summary>
        protected void AppendUnsignedSignatureProperty(TElXMLAdESElement Element, TElXMLCustomFormatter Formatter) {
            TElXMLUnsignedSignatureProperties USP;
            TElXMLDOMNode Reference;
            TElXMLDOMDocument doc;
            DoBeforeSaveUnsignedProperty(Element);
            USP = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;
            doc = FQualifyingProperties.XMLElement.OwnerDocument;
            if (Formatter != null)
            {
                Reference = USP.XMLElement.LastChild;
                // NodeType 3 is the DOM text-node type; when the container ends with text, the new
                // element goes before it so that text stays last.
                if ((Reference != null) && (Reference.NodeType == 3)) {
                    Formatter.InsertBefore(USP.XMLElement, Reference, Element, doc);
                } else {
                    Formatter.AppendElement(USP.XMLElement, Element as TElXMLCustomElement, doc);
                }
            } else {
                // Without a formatter the element is serialised into the owning document and
                // appended as is.
                USP.XMLElement.AppendChild(Element.SaveToXML(doc));
            }
        }

        /// <summary>
        /// Creates the UnsignedProperties element and its UnsignedSignatureProperties child when
        /// missing, so later appends have a parent. Throws EElXMLAdESError when
        /// QualifyingProperties or its XML element is absent.
        /// </summary>
        protected void EnsureUnsignedSignatureProperties(TElXMLCustomFormatter Formatter)
        {
            TElXMLDOMDocument doc;
            if ((FQualifyingProperties == null) || (FQualifyingProperties.XMLElement == null)) {
                throw new EElXMLAdESError("QualifyingProperties object not found (or signature is not calculated).");
            }
            if (FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement == null)
            {
                doc = FQualifyingProperties.XMLElement.OwnerDocument;
                // UnsignedProperties must exist first, because the next step appends to its
                // element.
                if (FQualifyingProperties.UnsignedProperties.XMLElement == null)
                {
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(FQualifyingProperties.XMLElement, FQualifyingProperties.UnsignedProperties as TElXMLCustomElement, doc);
                        Formatter.Push(FQualifyingProperties.XMLElement);
                    } else {
                        FQualifyingProperties.XMLElement.AppendChild(FQualifyingProperties.UnsignedProperties.SaveToXML(doc));
                    }
                }
                if (FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement == null)
                {
                    if (Formatter != null)
                    {
                        Formatter.AppendElement(FQualifyingProperties.UnsignedProperties.XMLElement, FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties as TElXMLCustomElement, doc);
                        Formatter.Push(FQualifyingProperties.UnsignedProperties.XMLElement);
                    } else {
                        FQualifyingProperties.UnsignedProperties.XMLElement.AppendChild(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.SaveToXML(doc));
                    }
                }
            }
        }

        /// <summary>
        /// Reparses UnsignedSignatureProperties from its element and refreshes FXAdESForm and
        /// FXAdESVersion, so later form checks and version branches see what was just written. A
        /// v1.3 signature that now contains TimeStampValidationData or v1.4.1 archive timestamps is
        /// treated as v1.4.1 from then on.
        /// </summary>
        protected virtual void ReloadUnsignedSignatureProperties()
        {
            TElXMLUnsignedSignatureProperties USP;

            FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.LoadFromXML(FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement);
            FXAdESForm = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XAdESForm;
            FXAdESVersion = FQualifyingProperties.XAdESVersion;

            USP = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;
            if (
                (FXAdESVersion == (Int16) TSBXAdESVersion.xv1_3) &&
                (
                ((USP.TimeStampValidationDataList != null) && (USP.TimeStampValidationDataList.Count > 0)) ||
                ((USP.ArchiveTimestampsV141 != null) && (USP.ArchiveTimestampsV141.Count > 0))))
            {
                FXAdESVersion = (Int16) TSBXAdESVersion.xv1_4_1;
            }
        }

        /// <summary>
        /// Validates Cert without collecting data for the caller; whatever the validator used still
        /// enters the PKI cache.
        /// </summary>
        protected TSBXAdESValidity ValidateCertificate(TElX509Certificate Cert)
        {
            TSBXAdESValidity RetVal;
            RetVal = ValidateCertificateAndCollectRevocationInfo(Cert, null, null, null);
            return RetVal;
        }

        /// <summary>
        /// Validates Cert at ValidationMoment and copies every certificate, CRL and OCSP response
        /// the validator used into the caller's collections (when non-null) and into the PKI cache,
        /// skipping duplicates. Returns xsvValid for cvOk, xsvInvalid for cvInvalid and
        /// xsvIncomplete for any other outcome.
        /// </summary>
        protected TSBXAdESValidity ValidateCertificateAndCollectRevocationInfo(
            TElX509Certificate Cert,
            TElCustomCertStorage Certs,
            TElCustomCRLStorage CRLs,
            ArrayList OCSPResponses)
        {
            TSBXAdESValidity RetVal;
            TSBCertificateValidity ValidationResult;
            Int32 ReasonCode;
            int i;
            TElX509CertificateValidator CertValidator;
            DateTime registeredCertValidationMoment;
            TElOCSPResponse NewOCSPResponse;

            RetVal = TSBXAdESValidity.xsvIncomplete;
            ValidationResult = TSBCertificateValidity.cvChainUnvalidated;
            ReasonCode = 0;
            LoadPKICache();

            // A caller-supplied validator is reused without reconfiguration; otherwise a new one
            // is built here and freed in the finally block.
            if (FCertificateValidator != null) {
                CertValidator = FCertificateValidator;
            } else {
                CertValidator = new TElX509CertificateValidator();
            }

            try
            {
                if (FCertificateValidator == null)
                {
                    CertValidator.UseSystemStorages = true;
                    CertValidator.IgnoreSystemTrust = true;
                    CertValidator.CheckCRL = true;
                    CertValidator.CheckOCSP = true;
                    CertValidator.OfflineMode = FOfflineMode;
                    // IgnoreChainValidationErrors also relaxes the internal validator: revocation
                    // checks stop being mandatory, CA key usage and the validity of trusted
                    // certificates are not enforced, invalid certificates are still processed and
                    // self-signed certificates are implicitly trusted.
                    if (FIgnoreChainValidationErrors)
                    {
                        CertValidator.MandatoryCRLCheck = false;
                        CertValidator.MandatoryOCSPCheck = false;
                        CertValidator.MandatoryRevocationCheck = false;
                        CertValidator.CheckValidityPeriodForTrusted = false;
                        CertValidator.IgnoreCAKeyUsage = true;
                        CertValidator.ValidateInvalidCertificates = true;
                        CertValidator.ForceCompleteChainValidationForTrusted = false;
                        CertValidator.ImplicitlyTrustSelfSignedCertificates = true;
                    }
                    // The caller's collections are offered as known data only to an internal
                    // validator.
                    if ((Certs != null) && (Certs.Count > 0)) {
                        CertValidator.AddKnownCertificates(Certs);
                    }
                    if ((CRLs != null) && (CRLs.Count > 0)) {
                        CertValidator.AddKnownCRLs(CRLs);
                    }
                    if (OCSPResponses != null)
                    {
                        int i2 = OCSPResponses.Count - 1;
                        for (i = 0; i <= i2; ++i) {
                            CertValidator.AddKnownOCSPResponses((TElOCSPResponse) OCSPResponses[i]);
                        }
                    }
                    // Missing CA certificates are resolved through HandleCACertificateNeeded,
                    // which consults the PKI cache and then OnCertificateNeeded.
                    CertValidator.OnCACertificateNeeded += new TSBCACertificateNeededEvent(HandleCACertificateNeeded);
                }
                // Both kinds of validator receive the PKI cache contents and the trusted
                // certificates.
                CertValidator.AddKnownCertificates(FCachedCertificates);
                CertValidator.AddKnownCRLs(FCachedCRLs);
                int i3 = FCachedOCSPResponses.Count - 1;
                for (i = 0; i <= i3; ++i) {
                    CertValidator.AddKnownOCSPResponses((TElOCSPResponse) FCachedOCSPResponses[i]);
                }
                if (FTrustedCertificates != null) {
                    CertValidator.AddTrustedCertificates(FTrustedCertificates);
                }

                // OnBeforeCertificateValidate runs after all preparation, so a handler sees and
                // can adjust the validator as it will be used.
                DoBeforeCertificateValidate(Cert, CertValidator);

                try
                {
                    // The FromOADate(0) value from the constructor means no moment was set, and
                    // the current UTC time is used.
                    if (!FValidationMoment.Equals(DateTime.FromOADate(0))) {
                        registeredCertValidationMoment = FValidationMoment;
                    } else {
                        registeredCertValidationMoment = DateTime.UtcNow;
                    }

                    CertValidator.Validate(Cert, null, FForceCompleteChainValidation, false, registeredCertValidationMoment, ref ValidationResult, ref ReasonCode);
                }
                catch
                {
                    // When errors are ignored, an exception from Validate is swallowed and
                    // ValidationResult keeps the value it held, which starts as cvChainUnvalidated
                    // and maps to xsvIncomplete.
                    if (!FIgnoreChainValidationErrors) {
                        throw;
                    }
                }

                if (ValidationResult == TSBCertificateValidity.cvOk) {
                    RetVal = TSBXAdESValidity.xsvValid;
                }
                else if (ValidationResult == TSBCertificateValidity.cvInvalid)  {
                    RetVal = TSBXAdESValidity.xsvInvalid;
                }

                // The used certificates are copied to Certs and the cache even when validation
                // failed.
                int i9 = CertValidator.UsedCertificates.Count - 1;
                for (i = 0; i <= i9; ++i)
                {
                    if ((Certs != null) && (Certs.IndexOf(CertValidator.UsedCertificates[i]) < 0)) {
                        Certs.Add(CertValidator.UsedCertificates[i], true);
                    }
                    if (FCachedCertificates.IndexOf(CertValidator.UsedCertificates[i]) < 0) {
                        FCachedCertificates.Add(CertValidator.UsedCertificates[i], true);
                    }
                }

                int i10 = CertValidator.UsedCRLs.Count - 1;
                for (i = 0; i <= i10; ++i)
                {
                    // CRLs are compared with SameCRL; one already present in the target is not
                    // added again.
                    if (CRLs != null)
                    {
                        bool CRLAlreadyExists = false;
                        int i4 = CRLs.Count - 1;
                        for (int j = 0; j <= i4; ++j) {
                            if (CRLs[j].SameCRL(CertValidator.UsedCRLs[i], true))
                            {
                                CRLAlreadyExists = true;
                                break;
                            }
                        }
                        if (!CRLAlreadyExists) {
                            CRLs.Add(CertValidator.UsedCRLs[i]);
                        }
                    }

                    bool crlAlreadyExists = false;
                    int i5 = FCachedCRLs.Count - 1;
                    for (int j = 0; j <= i5; ++j) {
                        if (FCachedCRLs[j].SameCRL(CertValidator.UsedCRLs[i], true))
                        {
                            crlAlreadyExists = true;
                            break;
                        }
                    }
                    if (!crlAlreadyExists) {
                        FCachedCRLs.Add(CertValidator.UsedCRLs[i]);
                    }
                }
                int i6 = CertValidator.UsedOCSPResponses.Count - 1;
                for (i = 0; i <= i6; ++i)
                {
                    if (OCSPResponses != null)
                    {
                        bool OCSPAlreadyExists = false;
                        int i7 = OCSPResponses.Count - 1;
                        for (int j = 0; j <= i7; ++j) {
                            // OCSP responses are compared with EqualsTo and stored as new objects
                            // filled by Assign, so the caller's list and the cache each own
                            // separate copies that must be disposed.
                            if ((CertValidator.UsedOCSPResponses[i] as TElOCSPResponse).EqualsTo((TElOCSPResponse) OCSPResponses[j]))
                            {
                                OCSPAlreadyExists = true;
                                break;
                            }
                        }
                        if (!OCSPAlreadyExists)
                        {
                            NewOCSPResponse = new TElOCSPResponse();
                            OCSPResponses.Add(NewOCSPResponse);
                            NewOCSPResponse.Assign(CertValidator.UsedOCSPResponses[i] as TElOCSPResponse);
                        }
                    }
                    bool ocspAlreadyExists = false;
                    int i8 = FCachedOCSPResponses.Count - 1;
                    for (int j = 0; j <= i8; ++j) {
                        if ((CertValidator.UsedOCSPResponses[i] as TElOCSPResponse).EqualsTo((TElOCSPResponse) FCachedOCSPResponses[j]))
                        {
                            ocspAlreadyExists = true;
                            break;
                        }
                    }
                    if (!ocspAlreadyExists)
                    {
                        NewOCSPResponse = new TElOCSPResponse();
                        FCachedOCSPResponses.Add(NewOCSPResponse);
                        NewOCSPResponse.Assign(CertValidator.UsedOCSPResponses[i] as TElOCSPResponse);
                    }
                }
            }
            finally
            {
                // Only a validator created in this method is freed.
                if (FCertificateValidator == null) {
                    object tmCertValidator = CertValidator;
                    FreeAndNil(ref tmCertValidator);
                    CertValidator = tmCertValidator as TElX509CertificateValidator;
                }
            }
            return RetVal;
        }

        /// <summary>
        /// Blocks the calling thread for FGracePeriod seconds; GracePeriod 5 sleeps 5000 ms, and
        /// zero returns at once.
        /// </summary>
        protected void AllowGracePeriod()
        {
            if (FGracePeriod != 0) {
                Thread.Sleep(FGracePeriod * 1000);
            }
        }

        /// <summary>
        /// Raises OnBeforeCertificateValidate when a handler is attached.
        /// </summary>
        protected void DoBeforeCertificateValidate(TElX509Certificate Cert, TElX509CertificateValidator CertValidator)
        {
            if (FOnBeforeCertificateValidate != null) {
                FOnBeforeCertificateValidate(this, Cert, CertValidator);
            }
        }

        /// <summary>
        /// Raises OnBeforeSaveUnsignedProperty with the element about to be written.
        /// </summary>
        protected void DoBeforeSaveUnsignedProperty(TElXMLAdESElement Element)
        {
            if (FOnBeforeSaveUnsignedProperty != null) {
                FOnBeforeSaveUnsignedProperty(this, Element);
            }
        }

        /// <summary>
        /// Finds a certificate for Lookup, first in the PKI cache and then through
        /// OnCertificateNeeded. A certificate from the handler is added to the cache unless IndexOf
        /// already finds it, and Cert is then set to the cache entry at that index. Cert is null
        /// when neither source gives one.
        /// </summary>
        protected void DoCertificateNeeded(TElCertificateLookup Lookup, ref TElX509Certificate Cert)
        {
            int i;
            Cert = null;
            LoadPKICache();

            // A null Lookup skips the cache search and goes straight to the handler.
            if (Lookup != null)
            {
                i = FCachedCertificates.FindFirst(Lookup);
                if (i >= 0)
                {
                    Cert = FCachedCertificates[i];
                    return;
                }
            }
            if (FOnCertificateNeeded != null)
            {
                FOnCertificateNeeded(this, Lookup, ref Cert);
                if (Cert != null)
                {
                    i = FCachedCertificates.IndexOf(Cert);
                    if (i < 0)
                    {
                        // Count is read before Add, so it is the index of the new entry; with 4
                        // cached certificates the new one lands at index 4.
                        i = FCachedCertificates.Count;
                        FCachedCertificates.Add(Cert, true);
                    }
                    Cert = FCachedCertificates[i];
                }
            }
        }

        /// <summary>
        /// Handler attached to an internal validator's OnCACertificateNeeded; CACertificate stays
        /// null when no certificate is found.
        /// </summary>
        protected void HandleCACertificateNeeded(Object Sender, TElX509Certificate Certificate, ref TElX509Certificate CACertificate)
        {
            TElCertificateLookup Lookup;
            // The lookup matches on subject parts, with SubjectRDN taken from the certificate's
            // IssuerRDN, and is resolved through DoCertificateNeeded.
            Lookup = new TElCertificateLookup(null);
            try
            {
                Lookup.Criteria = (Int32) TSBCertificateLookupCriteria.clcMatchSubjectPart;
                Lookup.Options = (Int32) (TSBCertificateLookupOption.cloStoreInMemory | TSBCertificateLookupOption.cloUseStorages);
                Lookup.SubjectRDN.Assign(Certificate.IssuerRDN);
                DoCertificateNeeded(Lookup, ref CACertificate);
            }
            finally
            {
                // The lookup object is freed after the search; the found certificate is the
                // cache's entry.
                object tmLookup = Lookup;
                FreeAndNil(ref tmLookup);
                Lookup = tmLookup as TElCertificateLookup;
            }
        }

        /// <summary>
        /// Asks OnStoreCertificate for the location to record for Cert. URI is reset to empty
        /// first, so with no handler, or a handler that leaves it, the reference gets an empty URI
        /// rather than the previous item's.
        /// </summary>
        protected void DoStoreCertificate(TElX509Certificate Cert, ref String URI)
        {
            URI = "";
            if (FOnStoreCertificate != null) {
                FOnStoreCertificate(this, Cert, ref URI);
            }
        }

        /// <summary>
        /// Same as DoStoreCertificate for a CRL, with the URI reset to empty before the handler
        /// runs.
        /// </summary>
        protected void DoStoreCRL(TElCertificateRevocationList CRL, ref String URI)
        {
            URI = "";
            if (FOnStoreCRL != null) {
                FOnStoreCRL(this, CRL, ref URI);
            }
        }

        /// <summary>
        /// Same as DoStoreCertificate for an OCSP response, with the URI reset to empty before the
        /// handler runs.
        /// </summary>
        protected void DoStoreOCSPResponse(TElOCSPResponse OCSPResponse, ref String URI)
        {
            URI = "";
            if (FOnStoreOCSPResponse != null) {
                FOnStoreOCSPResponse(this, OCSPResponse, ref URI);
            }
        }

        /// <summary>
        /// Resolves a certificate reference: the PKI cache is searched with a lookup built from
        /// CertID (subject part, serial number and certificate digest), then OnRetrieveCertificate
        /// is asked using URI, and finally DoCertificateNeeded runs with the same lookup.
        /// </summary>
        protected void DoRetrieveCertificate(String URI, TElXMLCertID CertID, ref TElX509Certificate Cert)
        {
            TElCertificateLookup Lookup;
            int FoundIndex;
            TElX509Certificate RetrievedCert;
            bool Dispose;
            Cert = null;

            LoadPKICache();
            Lookup = new TElCertificateLookup(null);
            try
            {
                Lookup.Criteria = (Int32) (TSBCertificateLookupCriteria.clcMatchSubjectPart | TSBCertificateLookupCriteria.clcMatchSerialNumber | TSBCertificateLookupCriteria.clcMatchCertificateHash);
                Lookup.Options = (Int32) (TSBCertificateLookupOption.cloStoreInMemory | TSBCertificateLookupOption.cloUseStorages);
                Lookup.CertificateHash = CertID.CertDigest.DigestValue;
                // The digest method URI stored in CertID is mapped to a hash algorithm so the
                // lookup can compare certificate hashes.
                Lookup.CertificateHashAlgorithm = DigestMethodToHashAlgorithm(URIToDigestMethod(CertID.CertDigest.DigestMethod));
                Lookup.IssuerRDN.Assign(CertID.IssuerSerial.IssuerRDN);
                Lookup.SerialNumber = CertID.IssuerSerial.SerialNumber;
                FoundIndex = FCachedCertificates.FindFirst(Lookup);
                if (FoundIndex >= 0)
                {
                    Cert = FCachedCertificates[FoundIndex];
                    return;
                }

                if (FOnRetrieveCertificate != null)
                {
                    RetrievedCert = null;
                    Dispose = false;
                    // The handler returns the certificate and a flag telling this method to free
                    // the handler's object after caching.
                    FOnRetrieveCertificate(this, URI, CertID, ref RetrievedCert, ref Dispose);
                    if (RetrievedCert != null)
                    {
                        // A certificate that does not match CertID raises EElXMLAdESError instead
                        // of being cached.
                        if (!CertID.IsMatch(RetrievedCert)) {
                            throw new EElXMLAdESError("Retrieved certificate does not match specified CertID.");
                        }
                        FoundIndex = FCachedCertificates.IndexOf(RetrievedCert);
                        if (FoundIndex < 0)
                        {
                            FoundIndex = FCachedCertificates.Count;
                            FCachedCertificates.Add(RetrievedCert, true);
                        }
                        Cert = FCachedCertificates[FoundIndex];
                        // Cert is taken from the cache before the handler's object is freed.
                        if (Dispose)
                        {
                            object tmRetrievedCert = RetrievedCert;
                            FreeAndNil(ref tmRetrievedCert);
                            RetrievedCert = tmRetrievedCert as TElX509Certificate;
                        }
                    }
                }
                // This call runs whether or not the handler produced a certificate.
                // DoCertificateNeeded first sets Cert to null, so the result is what its own cache
                // search or OnCertificateNeeded yields; a certificate cached just above is found
                // again if it satisfies Lookup.
                DoCertificateNeeded(Lookup, ref Cert);
            }
            finally
            {
                object tmLookup = Lookup;
                FreeAndNil(ref tmLookup);
                Lookup = tmLookup as TElCertificateLookup;
            }
        }

        /// <summary>
        /// CRLs are not searched in the cache first: with no OnRetrieveCRL handler, or a handler
        /// that returns nothing, CRL stays null. A returned CRL must match CRLRef, is added to the
        /// cache unless SameCRL finds it there, and CRL is set to the cache entry; the handler's
        /// object is freed only when it set Dispose.
        /// </summary>
        protected void DoRetrieveCRL(String URI, TElXMLCRLRef CRLRef, ref TElCertificateRevocationList CRL)
        {
            int FoundIndex;
            TElCertificateRevocationList RetrievedCRL;
            bool Dispose;
            CRL = null;

            LoadPKICache();
            if (FOnRetrieveCRL != null)
            {
                RetrievedCRL = null;
                Dispose = false;
                FOnRetrieveCRL(this, URI, CRLRef, ref RetrievedCRL, ref Dispose);
                if (RetrievedCRL != null)
                {
                    if (!CRLRef.IsMatch(RetrievedCRL)) {
                        throw new EElXMLAdESError("Retrieved CRL does not match specified CRLRef.");
                    }
                    FoundIndex = -1;
                    int i2 = FCachedCRLs.Count - 1;
                    for (int i = 0; i <= i2; ++i) {
                        if (FCachedCRLs[i].SameCRL(RetrievedCRL, true))
                        {
                            FoundIndex = i;
                            break;
                        }
                    }
                    if (FoundIndex < 0)
                    {
                        FoundIndex = FCachedCRLs.Count;
                        FCachedCRLs.Add(RetrievedCRL);
                    }
                    CRL = FCachedCRLs[FoundIndex];
                    if (Dispose)
                    {
                        object tmRetrievedCRL = RetrievedCRL;
                        FreeAndNil(ref tmRetrievedCRL);
                        RetrievedCRL = tmRetrievedCRL as TElCertificateRevocationList;
                    }
                }
            }
        }

        /// <summary>
        /// Works like DoRetrieveCRL, except that a response new to the cache is stored as a copy
        /// made by Assign and OCSPResponse then refers to that copy; a response already cached is
        /// returned as the cached object.
        /// </summary>
        protected void DoRetrieveOCSPResponse(String URI, TElXMLOCSPRef OCSPRef, ref TElOCSPResponse OCSPResponse)
        {
            int FoundIndex;
            TElOCSPResponse RetrievedOCSPResponse;
            bool Dispose;
            OCSPResponse = null;

            LoadPKICache();
            if (FOnRetrieveOCSPResponse != null)
            {
                RetrievedOCSPResponse = null;
                Dispose = false;
                FOnRetrieveOCSPResponse(this, URI, OCSPRef, ref RetrievedOCSPResponse, ref Dispose);
                if (RetrievedOCSPResponse != null)
                {
                    if (!OCSPRef.IsMatch(RetrievedOCSPResponse)) {
                        throw new EElXMLAdESError("Retrieved OCSP response does not match specified OCSPRef.");
                    }
                    FoundIndex = -1;
                    int i2 = FCachedOCSPResponses.Count - 1;
                    for (int i = 0; i <= i2; ++i) {
                        if (RetrievedOCSPResponse.EqualsTo(FCachedOCSPResponses[i] as TElOCSPResponse))
                        {
                            FoundIndex = i;
                            break;
                        }
                    }
                    if (FoundIndex < 0)
                    {
                        OCSPResponse = new TElOCSPResponse();
                        FCachedOCSPResponses.Add(OCSPResponse);
                        OCSPResponse.Assign(RetrievedOCSPResponse);
                    } else {
                        OCSPResponse = FCachedOCSPResponses[FoundIndex] as TElOCSPResponse;
                    }
                    if (Dispose)
                    {
                        object tmRetrievedOCSPResponse = RetrievedOCSPResponse;
                        FreeAndNil(ref tmRetrievedOCSPResponse);
                        RetrievedOCSPResponse = tmRetrievedOCSPResponse as TElOCSPResponse;
                    }
                }
            }
        }

        /// <summary>
        /// With Disposing, ClearPKICache disposes the cached OCSP responses and the three cache
        /// containers are freed; base.Dispose runs in the finally block even if that fails.
        /// </summary>
        protected override void Dispose(Boolean Disposing) {
            if (!FDisposed) {
              try {
                if (Disposing) {
                    ClearPKICache();
                    object tmFCachedOCSPResponses = FCachedOCSPResponses;
                    FreeAndNil(ref tmFCachedOCSPResponses);
                    FCachedOCSPResponses = tmFCachedOCSPResponses as ArrayList;
                    object tmFCachedCRLs = FCachedCRLs;
                    FreeAndNil(ref tmFCachedCRLs);
                    FCachedCRLs = tmFCachedCRLs as TElMemoryCRLStorage;
                    object tmFCachedCertificates = FCachedCertificates;
                    FreeAndNil(ref tmFCachedCertificates);
                    FCachedCertificates = tmFCachedCertificates as TElMemoryCertStorage;
                }
                FDisposed = true;
              }
              finally {
                base.Dispose(Disposing);
              }

            }
        }

        /// <summary>
        /// Returns null when there are no QualifyingProperties.
        /// </summary>
        protected TElXMLTimeStampValidationDataList GetTimeStampValidationDataList()
        {
            TElXMLTimeStampValidationDataList RetVal;
            if (FQualifyingProperties != null) {
                RetVal = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.TimeStampValidationDataList;
            } else {
                RetVal = null;
            }
            return RetVal;
        }

        /// <summary>
        /// Only stores the reference; this class never frees the supplied validator.
        /// </summary>
        protected void SetCertificateValidator(TElX509CertificateValidator Value)
        {
            FCertificateValidator = Value;
        }

        /// <summary>
        /// Stored and passed to every timestamp created by AddUnsignedPropertiesTimestamp.
        /// </summary>
        protected void SetCryptoProviderManager(TElCustomCryptoProviderManager Value)
        {
            FCryptoProviderManager = Value;
        }

        /// <summary>
        /// Stored by reference and added as trusted certificates on each validation.
        /// </summary>
        protected void SetTrustedCertificates(TElCustomCertStorage Value) {
            FTrustedCertificates = Value;
        }

        /// <summary>
        /// Creates the empty PKI cache and sets defaults: no validation moment (the FromOADate(0)
        /// marker), complete chain validation on, errors not ignored, online mode, no grace period.
        /// </summary>
        public TElXAdESProcessor(
            Component AOwner
            ) {
            FTrustedCertificates = null;
            FCachedCertificates = new TElMemoryCertStorage(null);
            FCachedCRLs = new TElMemoryCRLStorage();
            FCachedOCSPResponses = new ArrayList();
            FValidationMoment = DateTime.FromOADate(0);
            FForceCompleteChainValidation = true;
            FIgnoreChainValidationErrors = false;
            FOfflineMode = false;
            FGracePeriod = 0;
        }

        /// <summary>
        /// Overload with no formatter.
        /// </summary>
        public void AddCounterSignature(TElXMLProcessor Signer) {
            AddCounterSignature(Signer, null);
        }

        /// <summary>
        /// Signs with Signer, which must be a TElXMLSigner, into a new CounterSignature element
        /// appended to the unsigned signature properties; allowed only while the form is at most
        /// xfC. If signing or saving fails, the appended element is removed again and the exception
        /// is rethrown.
        /// </summary>
        public virtual void AddCounterSignature(TElXMLProcessor Signer, TElXMLCustomFormatter Formatter)
        {
            TElXMLSigner XMLSigner;
            TElXMLReference Ref;
            TElXMLCounterSignature CounterSignature;
            TElXMLDOMNode CounterSignatureElement;
            String UserId;
            int i;
            TElXMLDOMNode n;

            if (FXAdESForm > (Int16) TSBXAdESForm.xfC) {
                throw new EElXMLAdESError("Failed to add unsigned signature property from a lower XAdES form to existent signature with a higher XAdES form.");
            }
            EnsureUnsignedSignatureProperties(Formatter);

            XMLSigner = Signer as TElXMLSigner;
            int i2 = XMLSigner.References.Count - 1;
            for (i = 0; i <= i2; ++i)
            {
                Ref = XMLSigner.References.get_ReferenceDefault(i);
                // References that are not resolved and have no digest yet are matched by their
                // local Id against elements under the signature element, and their digest is
                // computed; any error in that step is swallowed and the reference stays as it was.
                if ((!Ref.IsURIResolved()) && ((Ref.DigestValue == null) || (((Array) Ref.DigestValue).Length == 0)))
                {
                    try
                    {
                        UserId = SBXMLUtils.__Global.ExtractIdFromLocalURI(Ref.URI);
                        // An empty Id from ExtractIdFromLocalURI leaves n null and the reference
                        // unchanged.
                        if (UserId != "") {
                            n = SBXMLUtils.__Global.FindElementById(FSignatureValueElement.ParentNode as TElXMLDOMElement, UserId);
                        } else {
                            n = null;
                        }
                        if (n != null)
                        {
                            Ref.URINode = n;
                            Ref.UpdateDigestValue();
                        }
                    } catch
                    {
                    }
                }
            }

            
            CounterSignature = new TElXMLCounterSignature(FXAdESVersion);
            try
            {
                // The CounterSignature element is written before signing so the signer can save
                // its output into it.
                AppendUnsignedSignatureProperty(CounterSignature, Formatter);
                CounterSignatureElement = CounterSignature.XMLElement;
                try
                {
                    XMLSigner.SignatureType = xstOrphan;
                    // An empty CanonicalizationMethod is taken to mean the signer has not
                    // generated its signature, so GenerateSignature runs before Save.
                    if (String.IsNullOrEmpty(XMLSigner.Signature.SignedInfo.CanonicalizationMethod)) {
                        XMLSigner.GenerateSignature();
                    }
                    XMLSigner.Save(ref CounterSignatureElement);
                } catch
                {
                    // Removing the element means a failed counter-signature leaves no
                    // CounterSignature element behind.
                    FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.XMLElement.RemoveChild(CounterSignatureElement);
                    throw;
                }
            } finally
            {
                object tmCounterSignature = CounterSignature;
                FreeAndNil(ref tmCounterSignature);
                CounterSignature = tmCounterSignature as TElXMLCounterSignature;
            }
            // Reparsing picks up the new counter-signature and any change of form.
            ReloadUnsignedSignatureProperties();
        }

        /// <summary>
        /// Overloads of the four timestamp methods with no formatter.
        /// </summary>
        public int AddSignatureTimestamp(TElCustomTSPClient ATSPClient) {
            return AddSignatureTimestamp(ATSPClient, null);
        }

        public int AddRefsOnlyTimestamp(TElCustomTSPClient ATSPClient) {
            return AddRefsOnlyTimestamp(ATSPClient, null);
        }

        public int AddSigAndRefsTimestamp(TElCustomTSPClient ATSPClient) {
            return AddSigAndRefsTimestamp(ATSPClient, null);
        }

        public int AddArchiveTimestamp(TElCustomTSPClient ATSPClient) {
            return AddArchiveTimestamp(ATSPClient, null);
        }

        /// <summary>
        /// Defaults: SHA-1 digest (xdmSHA1) and no formatter.
        /// </summary>
        public void AddAttributeCertificateRefs(TElCustomCertStorage Certs) {
            AddAttributeCertificateRefs(Certs, xdmSHA1, null);
        }

        /// <summary>
        /// Writes AttributeCertificateRefs listing each certificate in Certs with a digest made by
        /// DigestMethod and the URI returned by OnStoreCertificate. A null or empty storage writes
        /// nothing; a form above xfX1 or an existing AttributeCertificateRefs element raises
        /// EElXMLAdESError instead of extending it.
        /// </summary>
        public virtual void AddAttributeCertificateRefs(
            TElCustomCertStorage Certs,
            Int16 DigestMethod,
            TElXMLCustomFormatter Formatter)
        {
            TElXMLCompleteCertificateRefs CompleteCertificateRefs;
            int i;
            String URI;

            if ((Certs == null) || (Certs.Count == 0)) {
                return;
            }

            if (FXAdESForm > (Int16) TSBXAdESForm.xfX1) {
                throw new EElXMLAdESError("Failed to add unsigned signature property from a lower XAdES form to existent signature with a higher XAdES form.");
            }
            EnsureUnsignedSignatureProperties(Formatter);
            CompleteCertificateRefs = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.AttributeCertificateRefs;
            if (CompleteCertificateRefs.XMLElement != null) {
                throw new EElXMLAdESError("Unsigned signature property already exists.");
            }

            URI = "";
            int i3 = Certs.Count - 1;
            for (i = 0; i <= i3; ++i)
            {
                // URI is refreshed for each certificate by DoStoreCertificate, which resets it to
                // empty first.
                DoStoreCertificate(Certs[i], ref URI);
                int i4 = CompleteCertificateRefs.CertRefs.AddCertificate(Certs[i], DigestMethod, FXAdESVersion);
                CompleteCertificateRefs.CertRefs[i4].URI = URI;
            }
            AppendUnsignedSignatureProperty(CompleteCertificateRefs, Formatter);
            ReloadUnsignedSignatureProperties();
        }

        public void AddCompleteCertificateRefs(TElCustomCertStorage Certs) {
            AddCompleteCertificateRefs(Certs, xdmSHA1, null);
        }

        /// <summary>
        /// Same steps as AddAttributeCertificateRefs but fills CompleteCertificateRefs;
        /// AddValidationDataRefs passes the chain certificates used in validation other than the
        /// signing certificate.
        /// </summary>
        public virtual void AddCompleteCertificateRefs(
            TElCustomCertStorage Certs,
            Int16 DigestMethod,
            TElXMLCustomFormatter Formatter)
        {
            TElXMLCompleteCertificateRefs CompleteCertificateRefs;
            int i;
            String URI;

            if ((Certs == null) || (Certs.Count == 0))  {
                return;
            }

            if (FXAdESForm > (Int16) TSBXAdESForm.xfX1) {
                throw new EElXMLAdESError("Failed to add unsigned signature property from a lower XAdES form to existent signature with a higher XAdES form.");
            }
            EnsureUnsignedSignatureProperties(Formatter);
            CompleteCertificateRefs = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.CompleteCertificateRefs;
            if (CompleteCertificateRefs.XMLElement != null) {
                throw new EElXMLAdESError("Unsigned signature property already exists.");
            }

            URI = "";
            int i3 = Certs.Count - 1;
            for (i = 0; i <= i3; ++i)
            {
                DoStoreCertificate(Certs[i], ref URI);
                int i4 = CompleteCertificateRefs.CertRefs.AddCertificate(Certs[i], DigestMethod, FXAdESVersion);
                // Version 1.1.1 references get no URI, although the store event still runs for
                // each certificate.
                if (FXAdESVersion != (Int16) TSBXAdESVersion.xv1_1_1) {
                    CompleteCertificateRefs.CertRefs[i4].URI = URI;
                }
            }
            AppendUnsignedSignatureProperty(CompleteCertificateRefs, Formatter);
            ReloadUnsignedSignatureProperties();
        }

        /// <summary>
        /// Defaults: SHA-1 digests, responder identified by key, no formatter.
        /// </summary>
        public void AddAttributeRevocationRefs(
            TElCustomCRLStorage CRLs,
            ArrayList OCSPResponses)
        {
            AddAttributeRevocationRefs(
                CRLs,
                OCSPResponses,
                xdmSHA1,
                true,
                null);
        }

        /// <summary>
        /// Writes AttributeRevocationRefs with one CRLRef per CRL and one OCSPRef per response,
        /// each carrying the URI from the matching store event. Nothing is written when both inputs
        /// are null or empty; either one may be null alone.
        /// </summary>
        public void AddAttributeRevocationRefs(
            TElCustomCRLStorage CRLs,
            ArrayList OCSPResponses,
            Int16 DigestMethod,
            Boolean ResponderIdByKey,
            TElXMLCustomFormatter Formatter)
        {
            TElXMLCompleteRevocationRefs CompleteRevocationRefs;
            int i, j;
            String URI;
            TElOCSPResponse OCSPResponse;

            if ( ((CRLs == null) || (CRLs.Count == 0)) && ((OCSPResponses == null) || (OCSPResponses.Count == 0)) ) {
                return;
            }

            if (FXAdESForm > (Int16) TSBXAdESForm.xfX1) {
                throw new EElXMLAdESError("Failed to add unsigned signature property from a lower XAdES form to existent signature with a higher XAdES form.");
            }
            EnsureUnsignedSignatureProperties(Formatter);
            CompleteRevocationRefs = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.AttributeRevocationRefs;
            if (CompleteRevocationRefs.XMLElement != null) {
                throw new EElXMLAdESError("Unsigned signature property already exists.");
            }

            URI = "";
            if (CRLs != null)
            {
                int i2 = CRLs.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    DoStoreCRL(CRLs[i], ref URI);
                    j = CompleteRevocationRefs.CRLRefs.AddCRL(CRLs[i], DigestMethod, FXAdESVersion);
                    CompleteRevocationRefs.CRLRefs[j].CRLIdentifier.URI = URI;
                }
            }
            if (OCSPResponses != null)
            {
                int i2 = OCSPResponses.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    OCSPResponse = (TElOCSPResponse) OCSPResponses[i];
                    DoStoreOCSPResponse(OCSPResponse, ref URI);
                    // ResponderIdByKey selects how the responder is identified in the OCSPRef.
                    j = CompleteRevocationRefs.OCSPRefs.AddOCSP(OCSPResponse, ResponderIdByKey, DigestMethod, FXAdESVersion);
                    CompleteRevocationRefs.OCSPRefs[j].OCSPIdentifier.URI = URI;
                }
            }
            AppendUnsignedSignatureProperty(CompleteRevocationRefs, Formatter);
            ReloadUnsignedSignatureProperties();
        }

        public void AddCompleteRevocationRefs(
            TElCustomCRLStorage CRLs,
            ArrayList OCSPResponses)
        {
            AddCompleteRevocationRefs(CRLs, OCSPResponses, xdmSHA1, true, null);
        }

        /// <summary>
        /// Same as AddAttributeRevocationRefs but fills CompleteRevocationRefs, which
        /// AddValidationDataRefs feeds with the revocation data used for the signing certificate's
        /// chain.
        /// </summary>
        public void AddCompleteRevocationRefs(
            TElCustomCRLStorage CRLs,
            ArrayList OCSPResponses,
            Int16 DigestMethod,
            Boolean ResponderIdByKey,
            TElXMLCustomFormatter Formatter)
        {
            TElXMLCompleteRevocationRefs CompleteRevocationRefs;
            int i, j;
            String URI;
            TElOCSPResponse OCSPResponse;

             if ( ((CRLs == null) || (CRLs.Count == 0)) && ((OCSPResponses == null) || (OCSPResponses.Count == 0)) ) {
                return;
             }

            if (FXAdESForm > (Int16) TSBXAdESForm.xfX1) {
                throw new EElXMLAdESError("Failed to add unsigned signature property from a lower XAdES form to existent signature with a higher XAdES form.");
            }
            EnsureUnsignedSignatureProperties(Formatter);
            CompleteRevocationRefs = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.CompleteRevocationRefs;
            if (CompleteRevocationRefs.XMLElement != null) {
                throw new EElXMLAdESError("Unsigned signature property already exists.");
            }

            URI = "";
            if (CRLs != null)
            {
                int i2 = CRLs.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    DoStoreCRL(CRLs[i], ref URI);
                    j = CompleteRevocationRefs.CRLRefs.AddCRL(CRLs[i], DigestMethod, FXAdESVersion);
                    CompleteRevocationRefs.CRLRefs[j].CRLIdentifier.URI = URI;
                }
            }
            if (OCSPResponses != null)
            {
                int i2 = OCSPResponses.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    OCSPResponse = (TElOCSPResponse) OCSPResponses[i];
                    DoStoreOCSPResponse(OCSPResponse, ref URI);
                    j = CompleteRevocationRefs.OCSPRefs.AddOCSP(OCSPResponse, ResponderIdByKey, DigestMethod, FXAdESVersion);
                    CompleteRevocationRefs.OCSPRefs[j].OCSPIdentifier.URI = URI;
                }
            }
            AppendUnsignedSignatureProperty(CompleteRevocationRefs, Formatter);
            ReloadUnsignedSignatureProperties();
        }

        /// <summary>
        /// Uses the certificate from GetSignerCertificate with CRLs and OCSP included, SHA-1
        /// digests, key-based responder IDs and no formatter.
        /// </summary>
        public TSBXAdESValidity AddValidationDataRefs() {
            return AddValidationDataRefs(null, true, true, xdmSHA1, true, null);
        }

        public virtual TSBXAdESValidity AddValidationDataRefs(
            TElX509Certificate SigningCertificate,
            Int16 DigestMethod,
            Boolean ResponderIdByKey,
            TElXMLCustomFormatter Formatter)
        {
            return AddValidationDataRefs(SigningCertificate, true, true, DigestMethod, ResponderIdByKey, Formatter);
        }

        /// <summary>
        /// Builds the X1-level references: validates the signing certificate, writes
        /// CompleteCertificateRefs for the certificates used other than the signing one and
        /// CompleteRevocationRefs for the CRLs and OCSP responses used. For versions other than
        /// 1.1.1 with certified roles, it repeats this for the attribute certificates into
        /// AttributeCertificateRefs and AttributeRevocationRefs. Returns the combined validity.
        /// </summary>
        public virtual TSBXAdESValidity AddValidationDataRefs(
            TElX509Certificate SigningCertificate,
            Boolean IncludeCRL,
            Boolean IncludeOCSP,
            Int16 DigestMethod,
            Boolean ResponderIdByKey,
            TElXMLCustomFormatter Formatter)
        {
            TElCustomCertStorage Certs;
            TElCustomCRLStorage CRLs;
            ArrayList OCSPResponses;
            TSBXAdESValidity RetVal;
            TSBXAdESValidity ChainResult;
            int i;

            if (FXAdESForm > (Int16) TSBXAdESForm.xfX1) {
                throw new EElXMLAdESError("Failed to add unsigned signature property from a lower XAdES form to existent signature with a higher XAdES form.");
            }
            LoadPKICache();
            // A null SigningCertificate is replaced by GetSignerCertificate; if that also yields
            // null the call throws.
            if (SigningCertificate == null)
            {
                SigningCertificate = GetSignerCertificate();
                if (SigningCertificate == null) {
                    throw new EElXMLAdESError("Signing certificate not found");
                }
            }

            Certs = new TElMemoryCertStorage(null);
            CRLs = null;
            OCSPResponses = null;

            // An excluded revocation kind gets a null collection, which the validation step and
            // the writers treat as absent.
            if (IncludeCRL) {
                CRLs = new TElMemoryCRLStorage();
            }
            if (IncludeOCSP) {
                OCSPResponses = new ArrayList();
            }

            try
            {
                RetVal = ValidateCertificateAndCollectRevocationInfo(SigningCertificate, Certs, CRLs, OCSPResponses);
                // Unless errors are ignored, a non-valid chain returns before anything is written.
                if ((RetVal != TSBXAdESValidity.xsvValid) && (!FIgnoreChainValidationErrors)) {
                    return RetVal;
                }
                // The signing certificate itself is not referenced, so a chain of signer plus one
                // CA yields a single certificate reference; if Certs ends up empty,
                // AddCompleteCertificateRefs writes nothing.
                i = Certs.IndexOf(SigningCertificate);
                if (i >= 0) {
                    Certs.Remove(i);
                }
                AddCompleteCertificateRefs(Certs, DigestMethod, Formatter);
                AddCompleteRevocationRefs(CRLs, OCSPResponses, DigestMethod, ResponderIdByKey, Formatter);
                // The collections are emptied so the attribute references hold only data used for
                // the certified roles; OCSP copies are disposed before the list is cleared.
                if ((FXAdESVersion != (Int16) TSBXAdESVersion.xv1_1_1) && (!FSignerRole.IsEmpty()) && (FSignerRole.CertifiedRoles.Count > 0))
                {
                    Certs.Clear();
                    if (CRLs != null) {
                        CRLs.Clear();
                    }
                    if (OCSPResponses != null)
                    {
                        int i2 = OCSPResponses.Count - 1;
                        for (i = 0; i <= i2; ++i) {
                            (OCSPResponses[i] as TElOCSPResponse).Dispose();
                        }
                        OCSPResponses.Clear();
                    }
                    int i3 = FSignerRole.CertifiedRoles.Count - 1;
                    for (i = 0; i <= i3; ++i)
                    {
                        ChainResult = ValidateCertificateAndCollectRevocationInfo(FSignerRole.CertifiedRoles[i], Certs, CRLs, OCSPResponses);
                        // Same combination rule as for timestamps: Invalid outranks Incomplete,
                        // which outranks Valid.
                        if ((ChainResult == TSBXAdESValidity.xsvIncomplete) && (RetVal == TSBXAdESValidity.xsvValid)) {
                            RetVal = TSBXAdESValidity.xsvIncomplete;
                        } else if (ChainResult == TSBXAdESValidity.xsvInvalid) {
                            RetVal = TSBXAdESValidity.xsvInvalid;
                        }
                        if ((RetVal != TSBXAdESValidity.xsvValid) && (!FIgnoreChainValidationErrors)) {
                            // An early return here leaves the complete references already written
                            // in place.
                            return RetVal;
                        }
                        // Each attribute certificate is removed from Certs, as the signing
                        // certificate was above.
                        int i4 = Certs.IndexOf(FSignerRole.CertifiedRoles[i]);
                        if (i4 >= 0) {
                            Certs.Remove(i4);
                        }
                    }
                    AddAttributeCertificateRefs(Certs, DigestMethod, Formatter);
                    AddAttributeRevocationRefs(CRLs, OCSPResponses, DigestMethod, ResponderIdByKey, Formatter);
                }
            }
            finally
            {
            	// The OCSP copies are owned by this method and disposed before the list is freed,
            	// on every exit path.
            	if (OCSPResponses != null)
            	{
            		int i2 = OCSPResponses.Count - 1;
                    for (i = 0; i <= i2; ++i) {
                            (OCSPResponses[i] as TElOCSPResponse).Dispose();
                        }
                }
                object tmOCSPResponses = OCSPResponses;
                FreeAndNil(ref tmOCSPResponses);
                OCSPResponses = tmOCSPResponses as ArrayList;
                object tmCRLs = CRLs;
                FreeAndNil(ref tmCRLs);
                CRLs = tmCRLs as TElMemoryCRLStorage;
                object tmCerts = Certs;
                FreeAndNil(ref tmCerts);
                Certs = tmCerts as TElMemoryCertStorage;
            }
            return RetVal;
        }

        /// <summary>
        /// Overload with no formatter.
        /// </summary>
        public void AddAttrAuthoritiesCertValues(TElCustomCertStorage Certs) {
            AddAttrAuthoritiesCertValues(Certs, null);
        }

        /// <summary>
        /// Writes AttrAuthoritiesCertValues embedding each certificate of Certs. Empty input writes
        /// nothing; a form above xfX2 or an existing element raises EElXMLAdESError.
        /// </summary>
        public void AddAttrAuthoritiesCertValues(TElCustomCertStorage Certs, TElXMLCustomFormatter Formatter)
        {
            TElXMLCertificateValues CertsValues;
            int i;

            if ((Certs == null) || (Certs.Count == 0)) {
                return;
            }

            if (FXAdESForm > (Int16) TSBXAdESForm.xfX2) {
                throw new EElXMLAdESError("Failed to add unsigned signature property from a lower XAdES form to existent signature with a higher XAdES form.");
            }
            EnsureUnsignedSignatureProperties(Formatter);
            CertsValues = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.AttrAuthoritiesCertValues;
            if (CertsValues.XMLElement != null) {
                throw new EElXMLAdESError("Unsigned signature property already exists.");
            }

            int i2 = Certs.Count - 1;
            for (i = 0; i <= i2; ++i) {
                CertsValues.EncapsulatedX509Certificates.AddCertificate(Certs[i], FXAdESVersion);
            }
            AppendUnsignedSignatureProperty(CertsValues, Formatter);
            ReloadUnsignedSignatureProperties();
        }

        public void AddCertificateValues(TElCustomCertStorage Certs) {
            AddCertificateValues(Certs, null);
        }

        /// <summary>
        /// Same as AddAttrAuthoritiesCertValues but fills CertificateValues.
        /// </summary>
        public void AddCertificateValues(TElCustomCertStorage Certs, TElXMLCustomFormatter Formatter)
        {
            TElXMLCertificateValues CertsValues;
            int i;

            if ((Certs == null) || (Certs.Count == 0)) {
                return;
            }

            if (FXAdESForm > (Int16) TSBXAdESForm.xfX2) {
                throw new EElXMLAdESError("Failed to add unsigned signature property from a lower XAdES form to existent signature with a higher XAdES form.");
            }
            EnsureUnsignedSignatureProperties(Formatter);
            CertsValues = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.CertificateValues;
            if (CertsValues.XMLElement != null) {
                throw new EElXMLAdESError("Unsigned signature property already exists.");
            }

            int i2 = Certs.Count - 1;
            for (i = 0; i <= i2; ++i) {
                CertsValues.EncapsulatedX509Certificates.AddCertificate(Certs[i], FXAdESVersion);
            }
            AppendUnsignedSignatureProperty(CertsValues, Formatter);
            ReloadUnsignedSignatureProperties();
        }

        public void AddAttributeRevocationValues(
            TElCustomCRLStorage CRLs,
            ArrayList OCSPResponses)
        {
            AddAttributeRevocationValues(CRLs, OCSPResponses, null);
        }

        /// <summary>
        /// Writes AttributeRevocationValues embedding each CRL and OCSP response; nothing happens
        /// when both inputs are null or empty, and a form above xfX2 or an existing element raises
        /// EElXMLAdESError.
        /// </summary>
        public void AddAttributeRevocationValues(
            TElCustomCRLStorage CRLs,
            ArrayList OCSPResponses,
            TElXMLCustomFormatter Formatter)
        {
            TElXMLRevocationValues RevValues;
            int i;
            TElOCSPResponse OCSPResponse;

            if (((CRLs == null) || (CRLs.Count == 0)) && ((OCSPResponses == null) || (OCSPResponses.Count == 0)))  {
                return;
            }

            if (FXAdESForm > (Int16) TSBXAdESForm.xfX2) {
                throw new EElXMLAdESError("Failed to add unsigned signature property from a lower XAdES form to existent signature with a higher XAdES form.");
            }
            EnsureUnsignedSignatureProperties(Formatter);
            RevValues = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.AttributeRevocationValues;
            if (RevValues.XMLElement != null) {
                throw new EElXMLAdESError("Unsigned signature property already exists.");
            }

            if (CRLs != null)
            {
                int i2 = CRLs.Count - 1;
                for (i = 0; i <= i2; ++i) {
                    RevValues.CRLValues.AddCRL(CRLs[i], FXAdESVersion);
                }
            }
            if (OCSPResponses != null)
            {
                int i2 = OCSPResponses.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    OCSPResponse = (TElOCSPResponse) OCSPResponses[i];
                    RevValues.OCSPValues.AddOCSPResponse(OCSPResponse, FXAdESVersion);
                }
            }
            AppendUnsignedSignatureProperty(RevValues, Formatter);
            ReloadUnsignedSignatureProperties();
        }

        public void AddRevocationValues(
            TElCustomCRLStorage CRLs,
            ArrayList OCSPResponses)
        {
            AddRevocationValues(CRLs, OCSPResponses, null);
        }

        /// <summary>
        /// Same as AddAttributeRevocationValues but fills RevocationValues.
        /// </summary>
        public void AddRevocationValues(
            TElCustomCRLStorage CRLs,
            ArrayList OCSPResponses,
            TElXMLCustomFormatter Formatter)
        {
            TElXMLRevocationValues RevValues;
            int i;
            TElOCSPResponse OCSPResponse;

            if (((CRLs == null) || (CRLs.Count == 0)) && ((OCSPResponses == null) || (OCSPResponses.Count == 0))) {
                return;
            }

            if (FXAdESForm > (Int16) TSBXAdESForm.xfX2) {
                throw new EElXMLAdESError("Failed to add unsigned signature property from a lower XAdES form to existent signature with a higher XAdES form.");
            }
            EnsureUnsignedSignatureProperties(Formatter);
            RevValues = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.RevocationValues;
            if (RevValues.XMLElement != null)  {
                throw new EElXMLAdESError("Unsigned signature property already exists.");
            }

            if (CRLs != null)
            {
                int i2 = CRLs.Count - 1;
                for (i = 0; i <= i2; ++i) {
                    RevValues.CRLValues.AddCRL(CRLs[i], FXAdESVersion);
                }
            }
            if (OCSPResponses != null)
            {
                int i2 = OCSPResponses.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    OCSPResponse = (TElOCSPResponse) OCSPResponses[i];
                    RevValues.OCSPValues.AddOCSPResponse(OCSPResponse, FXAdESVersion);
                }
            }
            AppendUnsignedSignatureProperty(RevValues, Formatter);
            ReloadUnsignedSignatureProperties();
        }

        /// <summary>
        /// Uses the certificate from GetSignerCertificate with CRLs and OCSP included and no
        /// formatter.
        /// </summary>
        public TSBXAdESValidity AddValidationDataValues() {
            return AddValidationDataValues(null, true, true, null);
        }

        public virtual TSBXAdESValidity AddValidationDataValues(
            TElX509Certificate SigningCertificate,
            TElXMLCustomFormatter Formatter)
        {
            return AddValidationDataValues(SigningCertificate, true, true, Formatter);
        }

        /// <summary>
        /// X2-level counterpart of AddValidationDataRefs that embeds the certificates, CRLs and
        /// OCSP responses used in validation instead of referencing them. Unlike the refs variant,
        /// the signing certificate is not removed before CertificateValues is written, and the
        /// attribute branch needs version 1.3 or later.
        /// </summary>
        public virtual TSBXAdESValidity AddValidationDataValues(
            TElX509Certificate SigningCertificate,
            Boolean IncludeCRL,
            Boolean IncludeOCSP,
            TElXMLCustomFormatter Formatter)
        {
            TElCustomCertStorage Certs;
            TElCustomCRLStorage CRLs;
            ArrayList OCSPResponses;
            TSBXAdESValidity RetVal;
            TSBXAdESValidity ChainResult;
            int i;

            if (FXAdESForm > (Int16) TSBXAdESForm.xfX2) {
                throw new EElXMLAdESError("Failed to add unsigned signature property from a lower XAdES form to existent signature with a higher XAdES form.");
            }
            LoadPKICache();
            if (SigningCertificate == null)
            {
                SigningCertificate = GetSignerCertificate();
                if (SigningCertificate == null) {
                    throw new EElXMLAdESError("Signing certificate not found");
                }
            }

            Certs = new TElMemoryCertStorage(null);
            CRLs = null;
            OCSPResponses = null;

            if (IncludeCRL) {
                CRLs = new TElMemoryCRLStorage();
            }
            if (IncludeOCSP) {
                OCSPResponses = new ArrayList();
            }

            try
            {
                // A non-valid result returns before writing unless errors are ignored.
                RetVal = ValidateCertificateAndCollectRevocationInfo(SigningCertificate, Certs, CRLs, OCSPResponses);
                if ((RetVal != TSBXAdESValidity.xsvValid) && (!FIgnoreChainValidationErrors)) {
                    return RetVal;
                }

                AddCertificateValues(Certs, Formatter);
                AddRevocationValues(CRLs, OCSPResponses, Formatter);
                if ((FXAdESVersion >= (Int16) TSBXAdESVersion.xv1_3) && (!FSignerRole.IsEmpty()) && (FSignerRole.CertifiedRoles.Count > 0))
                {
                    // Emptied before the certified roles are validated, so
                    // AttrAuthoritiesCertValues and AttributeRevocationValues hold only that data.
                    Certs.Clear();
                    if (CRLs != null) {
                        CRLs.Clear();
                    }
                    if (OCSPResponses != null)
                    {
                        int i2 = OCSPResponses.Count - 1;
                        for (i = 0; i <= i2; ++i) {
                            (OCSPResponses[i] as TElOCSPResponse).Dispose();
                        }
                        OCSPResponses.Clear();
                    }
                    int i3 = FSignerRole.CertifiedRoles.Count - 1;
                    for (i = 0; i <= i3; ++i)
                    {
                        ChainResult = ValidateCertificateAndCollectRevocationInfo(FSignerRole.CertifiedRoles[i], Certs, CRLs, OCSPResponses);
                        if ((ChainResult == TSBXAdESValidity.xsvIncomplete) && (RetVal == TSBXAdESValidity.xsvValid)) {
                            RetVal = TSBXAdESValidity.xsvIncomplete;
                        } else if (ChainResult == TSBXAdESValidity.xsvInvalid) {
                            RetVal = TSBXAdESValidity.xsvInvalid;
                        }
                        if ((RetVal != TSBXAdESValidity.xsvValid) && (!FIgnoreChainValidationErrors)) {
                            return RetVal;
                        }
                        // The attribute certificates themselves are removed; only the other
                        // certificates used for their chains are embedded.
                        int i4 = Certs.IndexOf(FSignerRole.CertifiedRoles[i]);
                        if (i4 >= 0) {
                            Certs.Remove(i4);
                        }
                    }
                    AddAttrAuthoritiesCertValues(Certs, Formatter);
                    AddAttributeRevocationValues(CRLs, OCSPResponses, Formatter);
                }
            }
            finally
            {
            	if (OCSPResponses != null)
            	{
            		int i2 = OCSPResponses.Count - 1;
            		for (i = 0; i <= i2; ++i) {
                            (OCSPResponses[i] as TElOCSPResponse).Dispose();
                        }
                }
                object tmOCSPResponses = OCSPResponses;
                FreeAndNil(ref tmOCSPResponses);
                OCSPResponses = tmOCSPResponses as ArrayList;
                object tmCRLs = CRLs;
                FreeAndNil(ref tmCRLs);
                CRLs = tmCRLs as TElMemoryCRLStorage;
                object tmCerts = Certs;
                FreeAndNil(ref tmCerts);
                Certs = tmCerts as TElMemoryCertStorage;
            }
            return RetVal;
        }

        public TSBXAdESValidity AddTimestampValidationData()
        {
            return AddTimestampValidationData(null);
        }

        /// <summary>
        /// Gathers TSP infos from the signed data-object timestamps and every unsigned timestamp
        /// list, then validates all of them and writes their data into one TimeStampValidationData
        /// element with an empty URI. The gathered infos are disposed afterwards.
        /// </summary>
        public virtual TSBXAdESValidity AddTimestampValidationData(TElXMLCustomFormatter Formatter)
        {
            ArrayList TSPInfos;
            TElXMLUnsignedSignatureProperties UnsignedSigProp;

            TSPInfos = new ArrayList();
            try
            {
                UnsignedSigProp = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;

                // The collection order is signed data-object timestamps first, then signature,
                // refs-only, sig-and-refs, archive and v1.4.1 archive timestamps.
                LoadTimestampInfos(TSPInfos, FQualifyingProperties.SignedProperties.SignedDataObjectProperties.IndividualDataObjectsTimestamps);
                LoadTimestampInfos(TSPInfos, FQualifyingProperties.SignedProperties.SignedDataObjectProperties.AllDataObjectsTimestamps);
                LoadTimestampInfos(TSPInfos, UnsignedSigProp.SignatureTimestamps);
                LoadTimestampInfos(TSPInfos, UnsignedSigProp.RefsOnlyTimestamps);
                LoadTimestampInfos(TSPInfos, UnsignedSigProp.SigAndRefsTimestamps);
                LoadTimestampInfos(TSPInfos, UnsignedSigProp.ArchiveTimestamps);
                LoadTimestampInfos(TSPInfos, UnsignedSigProp.ArchiveTimestampsV141);

                return AddTimestampValidationData(TSPInfos, "", Formatter);
            }
            finally
            {
            	int i2 = TSPInfos.Count - 1;
                for (int i = 0; i <= i2; ++i) {
                    (TSPInfos[i] as TElClientTSPInfo).Dispose();
                }
                object tmTSPInfos = TSPInfos;
                FreeAndNil(ref tmTSPInfos);
                TSPInfos = tmTSPInfos as ArrayList;
            }
        }

        /// <summary>
        /// Wraps one TSPInfo in a list; unlike the overload above, the info is not disposed here,
        /// so the caller keeps ownership of it.
        /// </summary>
        public TSBXAdESValidity AddTimestampValidationData(TElClientTSPInfo TSPInfo, String URI, TElXMLCustomFormatter Formatter)
        {
            ArrayList TSPInfos;

            TSPInfos = new ArrayList();
            try
            {
                TSPInfos.Add(TSPInfo);
                return AddTimestampValidationData(TSPInfos, URI, Formatter);
            }
            finally
            {
                object tmTSPInfos = TSPInfos;
                FreeAndNil(ref tmTSPInfos);
                TSPInfos = tmTSPInfos as ArrayList;
            }
        }


        /// <summary>
        /// Overload with an empty URI.
        /// </summary>
        public void AddTimestampValidationData(
            TElCustomCertStorage Certs,
            TElCustomCRLStorage CRLs,
            ArrayList OCSPResponses,
            TElXMLCustomFormatter Formatter)
        {
            AddTimestampValidationData(Certs, CRLs, OCSPResponses, "", Formatter);
        }

        /// <summary>
        /// Writes one TimeStampValidationData element holding the given certificates, CRLs and OCSP
        /// responses. Nothing is written when all three are null or empty; versions below 1.3 raise
        /// EElXMLAdESError, and a 1.3 signature is promoted to 1.4.1 before the element is created.
        /// </summary>
        public void AddTimestampValidationData(
            TElCustomCertStorage Certs,
            TElCustomCRLStorage CRLs,
            ArrayList OCSPResponses,
            String URI,
            TElXMLCustomFormatter Formatter)
        {
            TElXMLTimeStampValidationData TSValidationData;
            TElXMLCertificateValues CertValues;
            TElXMLRevocationValues RevValues;
            int i;

            if (((Certs == null) || (Certs.Count == 0)) && ((CRLs == null) || (CRLs.Count == 0)) && ((OCSPResponses == null) || (OCSPResponses.Count == 0)))  {
                return;
            }
            if (FXAdESVersion < (Int16) TSBXAdESVersion.xv1_3) {
                throw new EElXMLAdESError("Invalid XAdES version");
            }
            if (FXAdESVersion == (Int16) TSBXAdESVersion.xv1_3) {
                FXAdESVersion = (Int16) TSBXAdESVersion.xv1_4_1;
            }

            EnsureUnsignedSignatureProperties(Formatter);
            // The element is added to TimeStampValidationDataList before it is filled and
            // appended; ReloadUnsignedSignatureProperties later rebuilds the list from the
            // document.
            TSValidationData = new TElXMLTimeStampValidationData(FXAdESVersion);
            FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.TimeStampValidationDataList.Add(TSValidationData);

            // An empty URI leaves the element's URI unset.
            if (!String.IsNullOrEmpty(URI)) {
                TSValidationData.URI = URI;
            }

            if (Certs != null)
            {
                CertValues = TSValidationData.CertificateValues;
                int i2 = Certs.Count - 1;
                for (i = 0; i <= i2; ++i) {
                    CertValues.EncapsulatedX509Certificates.AddCertificate(Certs[i], FXAdESVersion);
                }
            }

            RevValues = TSValidationData.RevocationValues;
            if (CRLs != null)
            {
                int i2 = CRLs.Count - 1;
                for (i = 0; i <= i2; ++i) {
                    RevValues.CRLValues.AddCRL(CRLs[i], FXAdESVersion);
                }
            }
            if (OCSPResponses != null)
            {
                int i2 = OCSPResponses.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    TElOCSPResponse OCSPResponse = (TElOCSPResponse) OCSPResponses[i];
                    RevValues.OCSPValues.AddOCSPResponse(OCSPResponse, FXAdESVersion);
                }
            }

            AppendUnsignedSignatureProperty(TSValidationData, Formatter);
            ReloadUnsignedSignatureProperties();
        }

        /// <summary>
        /// Finds the signer certificate in three steps: the value remembered by an earlier call,
        /// the first chain of FSigningCertificates, or the SigningCertificate references resolved
        /// through DoCertificateNeeded with KeyInfo certificates as fallback. In the last path the
        /// chosen certificate must also be in the PKI cache, matched by SHA-1 hash; that cache
        /// entry is returned and remembered, and null is returned otherwise.
        /// </summary>
        public TElX509Certificate GetSignerCertificate()
        {
            TElX509Certificate RetVal;
            TElXMLCertIDList Certificates;
            int i, j;
            TElX509Certificate FoundCert;
            TElCertificateLookup Lookup;
            RetVal = null;
            FoundCert = null;

            if (FCachedSignerCertificate != null) {
                RetVal = FCachedSignerCertificate;
                return RetVal;
            };

            // This path returns without setting FCachedSignerCertificate.
            if ((FSigningCertificates != null) && (FSigningCertificates.Count > 0) && (FSigningCertificates.ChainCount > 0)) {
                RetVal = FSigningCertificates[FSigningCertificates.get_Chains(0)];
                return RetVal;
            };

            Certificates = FQualifyingProperties.SignedProperties.SignedSignatureProperties.SigningCertificate;
            TElMemoryCertStorage FoundCerts = new TElMemoryCertStorage(null);
            try
            {
                int i2 = Certificates.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    Lookup = new TElCertificateLookup(null);
                    try
                    {
                        Lookup.Criteria = (Int32) (TSBCertificateLookupCriteria.clcMatchSubjectPart | TSBCertificateLookupCriteria.clcMatchSerialNumber | TSBCertificateLookupCriteria.clcMatchCertificateHash);
                        Lookup.Options = (Int32) (TSBCertificateLookupOption.cloStoreInMemory | TSBCertificateLookupOption.cloUseStorages);
                        Lookup.CertificateHash = Certificates[i].CertDigest.DigestValue;
                        Lookup.CertificateHashAlgorithm = DigestMethodToHashAlgorithm(URIToDigestMethod(Certificates[i].CertDigest.DigestMethod));
                        Lookup.IssuerRDN.Assign(Certificates[i].IssuerSerial.IssuerRDN);
                        Lookup.SerialNumber = Certificates[i].IssuerSerial.SerialNumber;

                        // DoCertificateNeeded resets FoundCert to null, so a previous iteration's
                        // result is not carried over.
                        DoCertificateNeeded(Lookup, ref FoundCert);
                        if (FoundCert != null) {
                            FoundCerts.Add(FoundCert, true);
                        }
                    } finally
                    {
                        object tmLookup = Lookup;
                        FreeAndNil(ref tmLookup);
                        Lookup = tmLookup as TElCertificateLookup;
                    }
                }
                // If the references gave no certificate or no chain, the KeyInfo certificates
                // replace them.
                if ((FoundCerts.Count == 0) || (FoundCerts.ChainCount == 0))
                {
                    FoundCerts.Clear();
                    if (FKeyInfo != null) {
                        FKeyInfo.ExtractAllCertificates(FoundCerts);
                    }
                }
                if ((FoundCerts.Count > 0) && (FoundCerts.ChainCount > 0))
                {
                    // get_Chains(0) gives the storage index of the first chain's certificate,
                    // which is then looked up in the PKI cache by its SHA-1 hash.
                    FoundCert = FoundCerts[FoundCerts.get_Chains(0)];
                    j = FCachedCertificates.FindByHashSHA1(FoundCert.GetHashSHA1());
                    if (j >= 0)
                    {
                        RetVal = FCachedCertificates[j];
                        FCachedSignerCertificate = RetVal;
                        return RetVal;
                    }
                }
            }
            finally
            {
                object tmFoundCerts = FoundCerts;
                FreeAndNil(ref tmFoundCerts);
                FoundCerts = tmFoundCerts as TElMemoryCertStorage;
            }
            return RetVal;
        }

        /// <summary>
        /// Disposes the cached OCSP responses, empties all three caches, forgets the signer
        /// certificate and lets the next LoadPKICache refill from the signature.
        /// </summary>
        public void ClearPKICache()
        {
            if (FCachedOCSPResponses != null )
            {
            	int i2 = FCachedOCSPResponses.Count - 1;
            	for (int i = 0; i <= i2; ++i) {
                        (FCachedOCSPResponses[i] as TElOCSPResponse).Dispose();
                    }
            }


            FCachedOCSPResponses.Clear();
            FCachedCRLs.Clear();
            FCachedCertificates.Clear();
            FCachedSignerCertificate = null;
            FCacheLoaded = false;
        }

        /// <summary>
        /// Collects the certificates the signature holds or references into Certs: KeyInfo,
        /// FSigningCertificates, certified roles, then by form certificate values (X2 and up) and
        /// resolved certificate references (X1 and up), and for v1.4.1 the certificates in
        /// TimeStampValidationData. The role and value steps skip certificates IndexOf already
        /// finds.
        /// </summary>
        public virtual void ExtractAllCertificates(TElCustomCertStorage Certs)
        {
            TElXMLUnsignedSignatureProperties UnsignedSP;
            int i;

            if (FKeyInfo != null) {
                FKeyInfo.ExtractAllCertificates(Certs);
            }
            if (FSigningCertificates != null) {
                FSigningCertificates.ExportTo(Certs);
            }
            // Exceptions while reading certified roles are swallowed.
            if (!FSignerRole.IsEmpty())
            {
            	try
            	{
                	int i2 = FSignerRole.CertifiedRoles.Count - 1;
                	for (i = 0; i <= i2; ++i)
                	{
                    	TElX509Certificate Cert = FSignerRole.CertifiedRoles[i];
                    	if (Certs.IndexOf(Cert) < 0) {
                        	Certs.Add(Cert, true);
                    	}
                	}
                } catch
                {
                }
            }
            // Values come before references; when Certs is the PKI cache, as in LoadPKICache,
            // DoRetrieveCertificate can then find referenced certificates among the embedded ones
            // without raising OnRetrieveCertificate.
            if (FXAdESForm >= (Int16) TSBXAdESForm.xfX2)
            {
                UnsignedSP = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;
                ExtractAllCertificates(UnsignedSP.CertificateValues, Certs);
                if (FXAdESVersion >= (Int16) TSBXAdESVersion.xv1_3) {
                    ExtractAllCertificates(UnsignedSP.AttrAuthoritiesCertValues, Certs);
                }
            }
            if (FXAdESForm >= (Int16) TSBXAdESForm.xfX1)
            {
                UnsignedSP = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;
                ExtractAllCertificates(UnsignedSP.CompleteCertificateRefs, Certs);
                if (FXAdESVersion != (Int16) TSBXAdESVersion.xv1_1_1) {
                    ExtractAllCertificates(UnsignedSP.AttributeCertificateRefs, Certs);
                }
            }
            // Timestamp validation data is read through GetTimeStampValidationDataList for version
            // 1.4.1 and later.
            if (FXAdESVersion >= (Int16) TSBXAdESVersion.xv1_4_1)
            {
                TElXMLTimeStampValidationDataList TSDataList = GetTimeStampValidationDataList();
                int i3 = TSDataList.Count - 1;
                for (i = 0; i <= i3; ++i) {
                    ExtractAllCertificates(TSDataList[i].CertificateValues, Certs);
                }
            }
        }

        /// <summary>
        /// Collects CRLs from revocation values (X2 and up), resolved revocation references (X1 and
        /// up) and, for v1.4.1, TimeStampValidationData, skipping CRLs SameCRL finds already
        /// present. References are resolved only through OnRetrieveCRL.
        /// </summary>
        public void ExtractAllCRLs(TElCustomCRLStorage CRLs)
        {
            TElXMLUnsignedSignatureProperties UnsignedSP;

            if (FXAdESForm >= (Int16) TSBXAdESForm.xfX2)
            {
                UnsignedSP = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;
                ExtractAllCRLs(UnsignedSP.RevocationValues, CRLs);
                if (FXAdESVersion >= (Int16) TSBXAdESVersion.xv1_3) {
                    ExtractAllCRLs(UnsignedSP.AttributeRevocationValues, CRLs);
                }
            }
            if (FXAdESForm >= (Int16) TSBXAdESForm.xfX1)
            {
                UnsignedSP = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;
                ExtractAllCRLs(UnsignedSP.CompleteRevocationRefs, CRLs);
                if (FXAdESVersion != (Int16) TSBXAdESVersion.xv1_1_1) {
                    ExtractAllCRLs(UnsignedSP.AttributeRevocationRefs, CRLs);
                }
            }
            if (FXAdESVersion >= (Int16) TSBXAdESVersion.xv1_4_1)
            {
                TElXMLTimeStampValidationDataList TSDataList = GetTimeStampValidationDataList();
                int i2 = TSDataList.Count - 1;
                for (int i = 0; i <= i2; ++i) {
                    ExtractAllCRLs(TSDataList[i].RevocationValues, CRLs);
                }
            }
        }

        /// <summary>
        /// Collects OCSP responses from the same sources as ExtractAllCRLs; each one is stored as a
        /// new copy made by Assign, which the owner of the list must dispose.
        /// </summary>
        public void ExtractAllOCSPResponses(ArrayList OCSPResponses)
        {
            TElXMLUnsignedSignatureProperties UnsignedSP;
            if (FXAdESForm >= (Int16) TSBXAdESForm.xfX2)
            {
                UnsignedSP = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;
                ExtractAllOCSPResponses(UnsignedSP.RevocationValues, OCSPResponses);
                if (FXAdESVersion >= (Int16) TSBXAdESVersion.xv1_3) {
                    ExtractAllOCSPResponses(UnsignedSP.AttributeRevocationValues, OCSPResponses);
                }
            }
            if (FXAdESForm >= (Int16) TSBXAdESForm.xfX1)
            {
                UnsignedSP = FQualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;
                ExtractAllOCSPResponses(UnsignedSP.CompleteRevocationRefs, OCSPResponses);
                if (FXAdESVersion != (Int16) TSBXAdESVersion.xv1_1_1) {
                    ExtractAllOCSPResponses(UnsignedSP.AttributeRevocationRefs, OCSPResponses);
                }
            }
            if (FXAdESVersion >= (Int16) TSBXAdESVersion.xv1_4_1)
            {
                TElXMLTimeStampValidationDataList TSDataList = GetTimeStampValidationDataList();
                int i2 = TSDataList.Count - 1;
                for (int i = 0; i <= i2; ++i) {
                    ExtractAllOCSPResponses(TSDataList[i].RevocationValues, OCSPResponses);
                }
            }
        }

        /// <summary>
        /// Handlers are combined and removed with Delegate.Combine and Delegate.Remove, so several
        /// can be attached at once.
        /// </summary>
        public event TSBXAdESBeforeSaveUnsignedPropertyEvent OnBeforeSaveUnsignedProperty
        {
            add
            {
                FOnBeforeSaveUnsignedProperty = Delegate.Combine(FOnBeforeSaveUnsignedProperty, value) as TSBXAdESBeforeSaveUnsignedPropertyEvent;
            }
            remove
            {
                FOnBeforeSaveUnsignedProperty = Delegate.Remove(FOnBeforeSaveUnsignedProperty, value) as TSBXAdESBeforeSaveUnsignedPropertyEvent;
            }
        }

        /// <summary>
        /// Raised just before Validate, with the certificate and the prepared validator.
        /// </summary>
        public event TSBXAdESBeforeCertificateValidateEvent OnBeforeCertificateValidate
        {
            add
            {
                FOnBeforeCertificateValidate = Delegate.Combine(FOnBeforeCertificateValidate, value) as TSBXAdESBeforeCertificateValidateEvent;
            }
            remove
            {
                FOnBeforeCertificateValidate = Delegate.Remove(FOnBeforeCertificateValidate, value) as TSBXAdESBeforeCertificateValidateEvent;
            }
        }

        /// <summary>
        /// Consulted when a certificate is missing from the PKI cache; a certificate it supplies is
        /// added to the cache.
        /// </summary>
        public event TSBXAdESCertificateNeededEvent OnCertificateNeeded
        {
            add
            {
                FOnCertificateNeeded = Delegate.Combine(FOnCertificateNeeded, value) as TSBXAdESCertificateNeededEvent;
            }
            remove
            {
                FOnCertificateNeeded = Delegate.Remove(FOnCertificateNeeded, value) as TSBXAdESCertificateNeededEvent;
            }
        }

        /// <summary>
        /// Lets the application supply the URI recorded in a certificate reference.
        /// </summary>
        public event TSBXAdESStoreCertificateEvent OnStoreCertificate
        {
            add
            {
                FOnStoreCertificate = Delegate.Combine(FOnStoreCertificate, value) as TSBXAdESStoreCertificateEvent;
            }
            remove
            {
                FOnStoreCertificate = Delegate.Remove(FOnStoreCertificate, value) as TSBXAdESStoreCertificateEvent;
            }
        }

        /// <summary>
        /// Lets the application supply the URI recorded in a CRL reference.
        /// </summary>
        public event TSBXAdESStoreCRLEvent OnStoreCRL
        {
            add
            {

                FOnStoreCRL = Delegate.Combine(FOnStoreCRL, value) as TSBXAdESStoreCRLEvent;
            }
            remove
            {
                FOnStoreCRL = Delegate.Remove(FOnStoreCRL, value) as TSBXAdESStoreCRLEvent;
            }
        }

        /// <summary>
        /// Lets the application supply the URI recorded in an OCSP reference.
        /// </summary>
        public event TSBXAdESStoreOCSPResponseEvent OnStoreOCSPResponse
        {
            add
            {
                FOnStoreOCSPResponse = Delegate.Combine(FOnStoreOCSPResponse, value) as TSBXAdESStoreOCSPResponseEvent;
            }
            remove
            {
                FOnStoreOCSPResponse = Delegate.Remove(FOnStoreOCSPResponse, value) as TSBXAdESStoreOCSPResponseEvent;
            }
        }

        /// <summary>
        /// Seconds waited by AllowGracePeriod.
        /// </summary>
        public Int32 GracePeriod
        {
            get
            {
                return FGracePeriod;
            }
            set
            {
                FGracePeriod = value;
            }
        }

        public Boolean OfflineMode
        {
            get
            {
                return FOfflineMode;
            }
            set
            {
                FOfflineMode = value;
            }
        }

        /// <summary>
        /// Leave at the default FromOADate(0) to validate at the current UTC time.
        /// </summary>
        public DateTime ValidationMoment
        {
            get
            {
                return FValidationMoment;
            }
            set
            {
                FValidationMoment = value;
            }
        }

        public Boolean ForceCompleteChainValidation
        {
            get
            {
                return FForceCompleteChainValidation;
            }
            set
            {
                FForceCompleteChainValidation = value;
            }
        }

        public Boolean IgnoreChainValidationErrors
        {
            get
            {
                return FIgnoreChainValidationErrors;
            }
            set
            {
                FIgnoreChainValidationErrors = value;
            }
        }

        /// <summary>
        /// The setter goes through SetTrustedCertificates, which keeps the given storage by
        /// reference.
        /// </summary>
        public TElCustomCertStorage TrustedCertificates
        {
            get
            {
                return FTrustedCertificates;
            }
            set
            {
                SetTrustedCertificates(value);
            }
        }

        public TElCustomCryptoProviderManager CryptoProviderManager
        {
            get
            {
                return FCryptoProviderManager;
            }
            set
            {
                SetCryptoProviderManager(value);
            }
        }

        /// <summary>
        /// Setting this makes validation use the supplied object instead of an internally
        /// configured one.
        /// </summary>
        public TElX509CertificateValidator CertificateValidator
        {
            get
            {
                return FCertificateValidator;
            }
            set
            {
                SetCertificateValidator(value);
            }
        }

        /// <summary>
        /// Resolves each CertID through DoRetrieveCertificate with its URI and adds the results not
        /// yet in Certs; an empty refs property does nothing.
        /// </summary>
        private void ExtractAllCertificates(
            TElXMLCompleteCertificateRefs CertRefs,
            TElCustomCertStorage Certs)
        {
            int i;
            TElXMLCertID CertID = null;
            TElX509Certificate Cert = null;
            if (!CertRefs.IsEmpty())
            {
                int i2 = CertRefs.CertRefs.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    CertID = CertRefs.CertRefs[i];
                    DoRetrieveCertificate(CertID.URI, CertID, ref Cert);
                    // DoRetrieveCertificate resets Cert on each call, so an unresolved reference
                    // adds nothing.
                    if ((Cert != null) && (Certs.IndexOf(Cert) < 0)) {
                        Certs.Add(Cert, true);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the embedded certificates into Certs, skipping those IndexOf already finds.
        /// </summary>
        private void ExtractAllCertificates(
            TElXMLCertificateValues CertValues,
            TElCustomCertStorage Certs)
        {
            int i;

            if (!CertValues.IsEmpty())
            {
                int i2 = CertValues.EncapsulatedX509Certificates.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    TElX509Certificate Cert = CertValues.EncapsulatedX509Certificates[i];
                    if (Certs.IndexOf(Cert) < 0) {
                        Certs.Add(Cert, true);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search with SameCRL; true at the first match, false for an empty storage.
        /// </summary>
        private Boolean HasCRL(TElCertificateRevocationList CRL, TElCustomCRLStorage CRLs)
        {
            Boolean RetVal;
            int i;
            RetVal = false;
            int i2 = CRLs.Count - 1;
            for (i = 0; i <= i2; ++i)
            {
                if (CRLs[i].SameCRL(CRL, true))
                {
                    RetVal = true;
                    break;
                }
            }
            return RetVal;
        }

        /// <summary>
        /// Resolves each CRLRef through DoRetrieveCRL and adds results HasCRL does not find.
        /// </summary>
        private void ExtractAllCRLs(
            TElXMLCompleteRevocationRefs RevRefs,
            TElCustomCRLStorage CRLs)
        {
            int i;
            TElXMLCRLRef CRLRef;
            TElCertificateRevocationList CRL = null;
            if (!RevRefs.IsEmpty())
            {
                int i2 = RevRefs.CRLRefs.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    CRLRef = RevRefs.CRLRefs[i];
                    DoRetrieveCRL(CRLRef.CRLIdentifier.URI, CRLRef, ref CRL);
                    if ((CRL != null) && (!HasCRL(CRL, CRLs))) {
                        CRLs.Add(CRL);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the embedded CRLs that HasCRL does not find in CRLs.
        /// </summary>
        private void ExtractAllCRLs(
            TElXMLRevocationValues RevValues,
            TElCustomCRLStorage CRLs)
        {
            int i;
            if (!RevValues.IsEmpty())
            {
                int i2 = RevValues.CRLValues.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    TElCertificateRevocationList CRL = RevValues.CRLValues[i];
                    if (!HasCRL(CRL, CRLs)) {
                        CRLs.Add(CRL);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search with EqualsTo; false for an empty list.
        /// </summary>
        private Boolean HasOCSPResponse(TElOCSPResponse OCSPResponse, ArrayList OCSPResponses)
        {
            Boolean RetVal;
            int i;
            RetVal = false;
            int i2 = OCSPResponses.Count - 1;
            for (i = 0; i <= i2; ++i)
            {
                if (OCSPResponse.EqualsTo((TElOCSPResponse) OCSPResponses[i]))
                {
                    RetVal = true;
                    break;
                }
            }
            return RetVal;
        }

        /// <summary>
        /// Resolves each OCSPRef through DoRetrieveOCSPResponse and adds a copy of each new
        /// response, so the cache keeps its own object.
        /// </summary>
        private void ExtractAllOCSPResponses(
            TElXMLCompleteRevocationRefs RevRefs,
            ArrayList OCSPResponses)
        {
            int i;
            TElXMLOCSPRef OCSPRef;
            TElOCSPResponse OCSPResponse = null;
            TElOCSPResponse OCSPResponseCopy;
            if (!RevRefs.IsEmpty())
            {
                int i2 = RevRefs.OCSPRefs.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    OCSPRef = RevRefs.OCSPRefs[i];
                    DoRetrieveOCSPResponse(OCSPRef.OCSPIdentifier.URI, OCSPRef, ref OCSPResponse);
                    if ((OCSPResponse != null) && (!HasOCSPResponse(OCSPResponse, OCSPResponses)))
                    {
                        OCSPResponseCopy = new TElOCSPResponse();
                        OCSPResponses.Add(OCSPResponseCopy);
                        OCSPResponseCopy.Assign(OCSPResponse);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a copy of each embedded OCSP response that EqualsTo does not match in the list.
        /// </summary>
        private void ExtractAllOCSPResponses(
            TElXMLRevocationValues RevValues,
            ArrayList OCSPResponses)
        {
            int i;
            TElOCSPResponse OCSPResponseCopy;
            if (!RevValues.IsEmpty())
            {
                int i2 = RevValues.OCSPValues.Count - 1;
                for (i = 0; i <= i2; ++i)
                {
                    if (!HasOCSPResponse(RevValues.OCSPValues[i], OCSPResponses))
                    {
                        OCSPResponseCopy = new TElOCSPResponse();
                        OCSPResponses.Add(OCSPResponseCopy);
                        OCSPResponseCopy.Assign(RevValues.OCSPValues[i]);
                    }
                }
            }
        }
    }
}
