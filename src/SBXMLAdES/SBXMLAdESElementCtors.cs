namespace SBXMLAdES
{
	// The shorter constructors of the XAdES elements: the name defaults to the element name of
	// the schema, and SupportedV141 to false (1.4.1 documents keep the 1.3.2 namespace for the
	// elements that 1.3.2 defines); only TimeStampValidationData, new in 1.4.1, takes true.

	public abstract partial class TElXMLAdESElement
	{
		/// <summary>
		/// Chains with a null name so the name comes from the type; "TElXMLSignedProperties" minus
		/// its first six characters, "TElXML", gives "SignedProperties".
		/// </summary>
		public TElXMLAdESElement(short AVersion) : this(AVersion, null)
		{
			// Applies only when the chained constructor left FName null; the result depends on the
			// type name alone, so renaming a class renames its element.
			if (FName == null)
				FName = GetType().Name.Substring(6);
		}

		/// <summary>
		/// Passes false for SupportedV141, the same default the two-name constructors below use.
		/// </summary>
		public TElXMLAdESElement(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLCRLIdentifier
	{
		public TElXMLCRLIdentifier(short AVersion) : this(AVersion, "CRLIdentifier")
		{
		}

		public TElXMLCRLIdentifier(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLCRLRef
	{
		public TElXMLCRLRef(short AVersion) : this(AVersion, "CRLRef")
		{
		}

		public TElXMLCRLRef(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLCertID
	{
		/// <summary>
		/// Defaults to "Cert", not the "CertID" that the type-name rule would give.
		/// </summary>
		public TElXMLCertID(short AVersion) : this(AVersion, "Cert")
		{
		}

		public TElXMLCertID(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLCertificateValues
	{
		public TElXMLCertificateValues(short AVersion) : this(AVersion, "CertificateValues")
		{
		}

		public TElXMLCertificateValues(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLCertifiedRole
	{
		public TElXMLCertifiedRole(short AVersion) : this(AVersion, "CertifiedRole")
		{
		}

		public TElXMLCertifiedRole(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLClaimedRole
	{
		public TElXMLClaimedRole(short AVersion) : this(AVersion, "ClaimedRole")
		{
		}

		public TElXMLClaimedRole(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLCommitmentTypeIndication
	{
		public TElXMLCommitmentTypeIndication(short AVersion) : this(AVersion, "CommitmentTypeIndication")
		{
		}

		public TElXMLCommitmentTypeIndication(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLCommitmentTypeQualifier
	{
		public TElXMLCommitmentTypeQualifier(short AVersion) : this(AVersion, "CommitmentTypeQualifier")
		{
		}

		public TElXMLCommitmentTypeQualifier(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLCompleteCertificateRefs
	{
		public TElXMLCompleteCertificateRefs(short AVersion) : this(AVersion, "CompleteCertificateRefs")
		{
		}

		public TElXMLCompleteCertificateRefs(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLCompleteRevocationRefs
	{
		public TElXMLCompleteRevocationRefs(short AVersion) : this(AVersion, "CompleteRevocationRefs")
		{
		}

		public TElXMLCompleteRevocationRefs(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLCounterSignature
	{
		public TElXMLCounterSignature(short AVersion) : this(AVersion, "CounterSignature")
		{
		}

		public TElXMLCounterSignature(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLDataObjectFormat
	{
		public TElXMLDataObjectFormat(short AVersion) : this(AVersion, "DataObjectFormat")
		{
		}

		public TElXMLDataObjectFormat(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLDigestAlgAndValue
	{
		public TElXMLDigestAlgAndValue(short AVersion) : this(AVersion, "DigestAlgAndValue")
		{
		}

		public TElXMLDigestAlgAndValue(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLEncapsulatedCRLValue
	{
		public TElXMLEncapsulatedCRLValue(short AVersion) : this(AVersion, "EncapsulatedCRLValue")
		{
		}

		public TElXMLEncapsulatedCRLValue(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLEncapsulatedOCSPValue
	{
		public TElXMLEncapsulatedOCSPValue(short AVersion) : this(AVersion, "EncapsulatedOCSPValue")
		{
		}

		public TElXMLEncapsulatedOCSPValue(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLEncapsulatedPKIData
	{
		public TElXMLEncapsulatedPKIData(short AVersion) : this(AVersion, "EncapsulatedPKIData")
		{
		}

		public TElXMLEncapsulatedPKIData(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLGenericTimestamp
	{
		/// <summary>
		/// Defaults to SignatureTimeStamp like TElXMLTimestamp and TElXMLTimestamp_v1_2_2; any
		/// other timestamp element needs its name passed in.
		/// </summary>
		public TElXMLGenericTimestamp(short AVersion) : this(AVersion, "SignatureTimeStamp")
		{
		}

		public TElXMLGenericTimestamp(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLHashDataInfo
	{
		public TElXMLHashDataInfo(short AVersion) : this(AVersion, "HashDataInfo")
		{
		}

		public TElXMLHashDataInfo(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLInclude
	{
		public TElXMLInclude(short AVersion) : this(AVersion, "Include")
		{
		}

		public TElXMLInclude(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLOCSPIdentifier
	{
		public TElXMLOCSPIdentifier(short AVersion) : this(AVersion, "OCSPIdentifier")
		{
		}

		public TElXMLOCSPIdentifier(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLOCSPRef
	{
		public TElXMLOCSPRef(short AVersion) : this(AVersion, "OCSPRef")
		{
		}

		public TElXMLOCSPRef(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLObjectIdentifier
	{
		public TElXMLObjectIdentifier(short AVersion) : this(AVersion, "ObjectIdentifier")
		{
		}

		public TElXMLObjectIdentifier(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLOtherRef
	{
		public TElXMLOtherRef(short AVersion) : this(AVersion, "OtherRef")
		{
		}

		public TElXMLOtherRef(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLQualifyingProperties
	{
		/// <summary>
		/// The default name is also what LoadFromXML compares the element's local name with,
		/// ignoring case, so changing it changes which elements load.
		/// </summary>
		public TElXMLQualifyingProperties(short AVersion) : this(AVersion, "QualifyingProperties")
		{
		}

		public TElXMLQualifyingProperties(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLQualifyingPropertiesReference
	{
		/// <summary>
		/// As with the other defaults, LoadFromXML accepts only an element with this local name, in
		/// any case.
		/// </summary>
		public TElXMLQualifyingPropertiesReference(short AVersion) : this(AVersion, "QualifyingPropertiesReference")
		{
		}

		public TElXMLQualifyingPropertiesReference(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLRevocationValues
	{
		public TElXMLRevocationValues(short AVersion) : this(AVersion, "RevocationValues")
		{
		}

		public TElXMLRevocationValues(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLSPURI
	{
		public TElXMLSPURI(short AVersion) : this(AVersion, "SPURI")
		{
		}

		public TElXMLSPURI(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLSPUserNotice
	{
		public TElXMLSPUserNotice(short AVersion) : this(AVersion, "SPUserNotice")
		{
		}

		public TElXMLSPUserNotice(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLSigPolicyQualifier
	{
		public TElXMLSigPolicyQualifier(short AVersion) : this(AVersion, "SigPolicyQualifier")
		{
		}

		public TElXMLSigPolicyQualifier(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLSignaturePolicyId
	{
		public TElXMLSignaturePolicyId(short AVersion) : this(AVersion, "SignaturePolicyId")
		{
		}

		public TElXMLSignaturePolicyId(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLSignaturePolicyIdentifier
	{
		public TElXMLSignaturePolicyIdentifier(short AVersion) : this(AVersion, "SignaturePolicyIdentifier")
		{
		}

		public TElXMLSignaturePolicyIdentifier(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLSignatureProductionPlace
	{
		public TElXMLSignatureProductionPlace(short AVersion) : this(AVersion, "SignatureProductionPlace")
		{
		}

		public TElXMLSignatureProductionPlace(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLSignedDataObjectProperties
	{
		public TElXMLSignedDataObjectProperties(short AVersion) : this(AVersion, "SignedDataObjectProperties")
		{
		}

		public TElXMLSignedDataObjectProperties(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLSignedProperties
	{
		/// <summary>
		/// TElXMLQualifyingProperties looks up and loads this child under this same name.
		/// </summary>
		public TElXMLSignedProperties(short AVersion) : this(AVersion, "SignedProperties")
		{
		}

		public TElXMLSignedProperties(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLSignedSignatureProperties
	{
		/// <summary>
		/// TElXMLSignedProperties finds this section by the same fixed name before loading it.
		/// </summary>
		public TElXMLSignedSignatureProperties(short AVersion) : this(AVersion, "SignedSignatureProperties")
		{
		}

		public TElXMLSignedSignatureProperties(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLSignerRole
	{
		public TElXMLSignerRole(short AVersion) : this(AVersion, "SignerRole")
		{
		}

		public TElXMLSignerRole(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLTimeStampValidationData
	{
		public TElXMLTimeStampValidationData(short AVersion) : this(AVersion, "TimeStampValidationData")
		{
		}

		/// <summary>
		/// The only two-name constructor here that passes true.
		/// </summary>
		public TElXMLTimeStampValidationData(short AVersion, string AName) : this(AVersion, AName, true)
		{
		}
	}

	public partial class TElXMLTimestamp
	{
		public TElXMLTimestamp(short AVersion) : this(AVersion, "SignatureTimeStamp")
		{
		}

		public TElXMLTimestamp(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLTimestamp_v1_2_2
	{
		public TElXMLTimestamp_v1_2_2(short AVersion) : this(AVersion, "SignatureTimeStamp")
		{
		}

		public TElXMLTimestamp_v1_2_2(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLUnsignedDataObjectProperty
	{
		/// <summary>
		/// TElXMLUnsignedProperties creates entries with this constructor when loading and resets
		/// the name to this value before saving.
		/// </summary>
		public TElXMLUnsignedDataObjectProperty(short AVersion) : this(AVersion, "UnsignedDataObjectProperty")
		{
		}

		public TElXMLUnsignedDataObjectProperty(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLUnsignedProperties
	{
		/// <summary>
		/// TElXMLQualifyingProperties looks up this child under the same name.
		/// </summary>
		public TElXMLUnsignedProperties(short AVersion) : this(AVersion, "UnsignedProperties")
		{
		}

		public TElXMLUnsignedProperties(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}

	public partial class TElXMLUnsignedSignatureProperties
	{
		public TElXMLUnsignedSignatureProperties(short AVersion) : this(AVersion, "UnsignedSignatureProperties")
		{
		}

		public TElXMLUnsignedSignatureProperties(short AVersion, string AName) : this(AVersion, AName, false)
		{
		}
	}
}
