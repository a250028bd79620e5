using System;
using System.Runtime.InteropServices;
using SBXMLAdES;
using SBX509;
using SBCRL;
using SBOCSPClient;
using SBCustomCertStorage;
using SBCertValidator;

namespace SBXMLAdESIntf
{
	/// <summary>Outcome of validating XAdES data (certificate chains, timestamps, revocation values).</summary>
	[ComVisible(true)]
	public enum TSBXAdESValidity
	{
		xsvValid,
		xsvInvalid,
		xsvIncomplete
	}

	public delegate void TSBXAdESBeforeCertificateValidateEvent(object Sender, TElX509Certificate Certificate, TElX509CertificateValidator CertValidator);

	public delegate void TSBXAdESBeforeSaveUnsignedPropertyEvent(object Sender, TElXMLAdESElement Element);

	/// <summary>
	/// A handler may assign Certificate through the ref parameter to supply one that matches
	/// Lookup.
	/// </summary>
	public delegate void TSBXAdESCertificateNeededEvent(object Sender, TElCertificateLookup Lookup, ref TElX509Certificate Certificate);

	/// <summary>
	/// A handler may set URI through the ref parameter. The CRL and OCSP store events below work
	/// the same way.
	/// </summary>
	public delegate void TSBXAdESStoreCertificateEvent(object Sender, TElX509Certificate Certificate, ref string URI);

	public delegate void TSBXAdESStoreCRLEvent(object Sender, TElCertificateRevocationList CRL, ref string URI);

	public delegate void TSBXAdESStoreOCSPResponseEvent(object Sender, TElOCSPResponse OCSPResponse, ref string URI);

	/// <summary>Dispose tells the caller to free the returned object once used.</summary>
	public delegate void TSBXAdESRetrieveCertificateEvent(object Sender, string URI, TElXMLCertID CertID, ref TElX509Certificate Certificate, ref bool Dispose);

	/// <summary>
	/// Same contract as certificate retrieval: Dispose reports whether the caller must free the
	/// returned CRL, and the OCSP event does likewise.
	/// </summary>
	public delegate void TSBXAdESRetrieveCRLEvent(object Sender, string URI, TElXMLCRLRef CRLRef, ref TElCertificateRevocationList CRL, ref bool Dispose);

	public delegate void TSBXAdESRetrieveOCSPResponseEvent(object Sender, string URI, TElXMLOCSPRef OCSPRef, ref TElOCSPResponse OCSPResponse, ref bool Dispose);
}
