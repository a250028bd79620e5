using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
#if MONO
    using System.Security.Cryptography;
#endif
using SBUtils;
using SBXMLCore;
using SBXMLUtils;
using SBSymmetricCrypto;
using SBCryptoProv;
using SBX509;
using SBSHA;
using SBHMAC;
using SBMath;
using SBASN1;
using SBASN1Tree;
using SBXMLDefs;
using SBHashFunction;
using SBRSA;
using SBPublicKeyCrypto;
using SBConstants;
using SBCustomCertStorage;

namespace SBXMLSig
{
#pragma warning disable 1591
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class Unit : __Global
	{
		public Unit() : base()
		{
		}
	}
	
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class __Global
	{
		internal const String sNoKeyDataAvailable = "No key data available.";
		internal const String sHMACKeyDataExpected = "HMAC key data expected.";
		internal const String sDSAKeyDataExpected = "DSA key data expected.";
		internal const String sRSAKeyDataExpected = "RSA key data expected.";
		internal const String sGOST94KeyDataExpected = "GOST R 34.10-94 key data expected.";
		internal const String sGOST2001KeyDataExpected = "GOST R 34.10-2001 key data expected.";
		internal const String sUnsupportedHMACMethod = "HMAC method not supported.";
		internal const String sUnsupportedSignMethod = "Signature method not supported.";
		internal const String sUnsupportedSignatureAlgorithm = "Unsupported signature algorithm.";
		internal const String sSignatureNotLoaded = "Signature not loaded or already removed.";
		internal const String sNoCanon = "No canonicalization method used.";
		internal const String sCertUnsupportedSignMethod = "Signature method not supported for this type of the certificate.";
		internal const String sTooManyQualifyingProperties = "Too many QualifyingProperties elements.";
		internal const String sTooManySignatureProperties = "SignatureProperties element exist in more than one QualifyingProperties.";
		internal const String sNoSignatureProperties = "SignatureProperties element doesn't exist in QualifyingProperties.";
		internal static readonly int[] HMACOutputLengthes = new int[] {128, 160, 224, 256, 384, 512, 160};
		internal const String sInternalError = "Internal error";
		internal const String SBadAsyncState = "Bad asynchronous operation state";
		internal const String sfTimestampFailed = "Timestamp failed ({0}).";
		public __Global()
		{
		}
	}
#pragma warning restore 1591
}
