/*
 * Shared constants for the XAdES layer: flags for property kinds, bit flags for signature
 * validation results, message texts and internal timestamp kind codes. Unit derives from __Global,
 * so the same constants can be reached through either class name.
 */
using SBX509;
using SBCRL;
using SBXMLDefs;
using SBXMLCore;
using SBConstants;
using SBXMLTransform;
using SBPKCS12;
using SBUtils;
using SBXMLSec;
using SBRDN;
using SBXMLUtils;

using System.Runtime.InteropServices;

namespace SBXMLAdESIntf
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class __Global
	{

		#region Constants
		/// <summary>
		/// Each of these flags uses its own single bit, so they can be combined with bitwise OR.
		/// </summary>
		public const int xipSignerRole = 0x0001;
		
		public const int xipProductionPlace = 0x0002;
		
		
		
		/// <summary>
		/// Validation result flags each occupy a separate bit, so several problems fit in one int:
		/// for example xvrNotSigned combined with xvrSignatureTimestampInvalid gives 0x00100002.
		/// Signature and certificate problems use the low bits up to 0x20, and timestamp problems
		/// start at 0x00010000 as Invalid and Incomplete pairs on adjacent bits.
		/// </summary>
		public const int xvrInternalError = 0x00000001;
		
		public const int xvrNotSigned = 0x00000002;
		
		public const int xvrNoSigningCertificate = 0x00000004;
		
		public const int xvrSigningCertificateNotSigned = 0x00000008;
		
		public const int xvrSigningCertificateIncomplete = 0x00000010;
		
		public const int xvrSigningCertificateInvalid = 0x00000020;
		
		public const int xvrIndividualDataObjectsTimestampInvalid = 0x00010000;
		
		public const int xvrIndividualDataObjectsTimestampIncomplete = 0x00020000;
		
		public const int xvrAllDataObjectsTimestampInvalid = 0x00040000;
		
		public const int xvrAllDataObjectsTimestampIncomplete = 0x00080000;
		
		public const int xvrSignatureTimestampInvalid = 0x00100000;
		
		public const int xvrSignatureTimestampIncomplete = 0x00200000;
		
		public const int xvrRefsOnlyTimestampInvalid = 0x00400000;
		
		public const int xvrRefsOnlyTimestampIncomplete = 0x00800000;
		
		public const int xvrSigAndRefsTimestampInvalid = 0x01000000;
		
		public const int xvrSigAndRefsTimestampIncomplete = 0x02000000;
		
		public const int xvrArchiveTimestampInvalid = 0x04000000;
		
		public const int xvrArchiveTimestampIncomplete = 0x08000000;

		/// <summary>
		/// Exception and error message texts, internal so they are visible only inside this
		/// assembly.
		/// </summary>
		internal const string SQualifyingPropertiesNotFound = "QualifyingProperties object not found (or signature is not calculated).";
		internal const string SSigningCertNotFound = "Signing certificate not found";
		internal const string SUnsignedSignaturePropertyAlreadyExists = "Unsigned signature property already exists.";
		internal const string SFailedToAddUnsignedSignaturePropertyToHigherForm = "Failed to add unsigned signature property from a lower XAdES form to existent signature with a higher XAdES form.";
		internal const string SRetrievedCertificateBadMatch = "Retrieved certificate does not match specified CertID.";
		internal const string SRetrievedCRLBadMatch = "Retrieved CRL does not match specified CRLRef.";
		internal const string SRetrievedOCSPResponseBadMatch = "Retrieved OCSP response does not match specified OCSPRef.";
		internal const string SInvalidXAdESVersion = "Invalid XAdES version";
		internal const string SValidationInformationIncomplete = "Collected validation information is not complete";

		/// <summary>
		/// Timestamp kind codes are not all single bits: TSP_SIG_AND_REFS (3) equals TSP_SIGNATURE
		/// | TSP_REFS_ONLY, TSP_ARCHIVE (7) adds bit 4 to that, and TSP_ARCHIVE_1_4_1 (0x27) adds
		/// bit 0x20 to TSP_ARCHIVE. A bitwise test for TSP_SIGNATURE therefore also matches 3, 7
		/// and 0x27, so whole values must be compared to tell the kinds apart.
		/// </summary>
		internal const int TSP_SIGNATURE = 0x00000001;
		
		internal const int TSP_REFS_ONLY = 0x00000002;
		
		internal const int TSP_SIG_AND_REFS = 0x00000003;
		
		internal const int TSP_ARCHIVE = 0x00000007;
		
		internal const int TSP_ALL_DATA_OBJ = 0x00000008;
		
		internal const int TSP_I_DATA_OBJ = 0x00000010;

		internal const int TSP_ARCHIVE_1_4_1 = 0x00000027;
		#endregion

	}



	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class Unit : __Global
	{
	}
}
