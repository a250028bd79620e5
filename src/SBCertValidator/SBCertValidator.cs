using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1.X509;
using SBCRL;
using SBCRLStorage;
using SBCustomCertStorage;
using SBOCSPClient;
using SBUtils;
using SBX509;

namespace SBCertValidator
{
	[ComVisible(true)]
	public enum TSBCertificateValidity
	{
		cvOk,
		cvSelfSigned,
		cvInvalid,
		cvChainUnvalidated
	}

	/// <summary>The reason bits Validate reports.</summary>
	[ComVisible(true)]
	[Flags]
	public enum TSBCertificateValidityReason
	{
		vrRevoked = 2,
		vrNotYetValid = 4,
		vrExpired = 8,
		vrUnknownCA = 0x20,
		vrCAUnauthorized = 0x40,
		vrCRLNotVerified = 0x80,
		vrOCSPNotVerified = 0x100
	}

	public delegate void TSBCACertificateNeededEvent(object Sender, TElX509Certificate Certificate, ref TElX509Certificate CACertificate);

	/// <summary>
	/// Builds a certificate's chain from the known, trusted and (optionally) system certificates,
	/// and checks signatures, validity periods, CA rights and revocation with the known CRLs and
	/// OCSP responses. Nothing is fetched from the network.
	/// </summary>
	[ComVisible(true)]
	public class TElX509CertificateValidator : TSBComponentBase
	{
		private readonly TElMemoryCertStorage FKnown = new TElMemoryCertStorage(null);
		private readonly TElMemoryCertStorage FTrusted = new TElMemoryCertStorage(null);
		private readonly TElMemoryCRLStorage FKnownCRLs = new TElMemoryCRLStorage();
		private readonly List<TElOCSPResponse> FKnownOCSP = new List<TElOCSPResponse>();
		private readonly TElMemoryCertStorage FUsedCertificates = new TElMemoryCertStorage(null);
		private readonly TElMemoryCRLStorage FUsedCRLs = new TElMemoryCRLStorage();
		private readonly ArrayList FUsedOCSPResponses = new ArrayList();

		public TElX509CertificateValidator()
		{
			// By default every revocation check is on and mandatory, and trusted certificates have
			// their validity periods checked.
			CheckCRL = true;
			CheckOCSP = true;
			MandatoryCRLCheck = true;
			MandatoryOCSPCheck = true;
			MandatoryRevocationCheck = true;
			CheckValidityPeriodForTrusted = true;
		}

		public bool UseSystemStorages { get; set; }
		public bool IgnoreSystemTrust { get; set; }
		public bool CheckCRL { get; set; }
		public bool CheckOCSP { get; set; }
		/// <summary>Kept for callers; the validator works offline always.</summary>
		public bool OfflineMode { get; set; }
		/// <summary>A certificate naming CRL distribution points must be checked by a known CRL.</summary>
		public bool MandatoryCRLCheck { get; set; }
		/// <summary>A certificate naming an OCSP responder must be checked by a known OCSP response.</summary>
		public bool MandatoryOCSPCheck { get; set; }
		/// <summary>Every non-trusted certificate of the chain must be checked by a CRL or an OCSP response.</summary>
		public bool MandatoryRevocationCheck { get; set; }
		public bool CheckValidityPeriodForTrusted { get; set; }
		public bool IgnoreCAKeyUsage { get; set; }
		/// <summary>Goes on along the chain after a failure, so the used data is still collected.</summary>
		public bool ValidateInvalidCertificates { get; set; }
		public bool ForceCompleteChainValidationForTrusted { get; set; }
		public bool ImplicitlyTrustSelfSignedCertificates { get; set; }

		public event TSBCACertificateNeededEvent OnCACertificateNeeded;

		public TElCustomCertStorage UsedCertificates
		{
			get { return FUsedCertificates; }
		}

		public TElCustomCRLStorage UsedCRLs
		{
			get { return FUsedCRLs; }
		}

		/// <summary>The TElOCSPResponse objects used.</summary>
		public ArrayList UsedOCSPResponses
		{
			get { return FUsedOCSPResponses; }
		}

		public void AddKnownCertificates(TElCustomCertStorage Storage)
		{
			if (Storage != null)
				Storage.ExportTo(FKnown);
		}

		public void AddTrustedCertificates(TElCustomCertStorage Storage)
		{
			if (Storage != null)
				Storage.ExportTo(FTrusted);
		}

		public void AddKnownCRLs(TElCustomCRLStorage Storage)
		{
			if (Storage != null)
				for (int i = 0; i < Storage.Count; i++)
					FKnownCRLs.Add(Storage[i]);
		}

		public void AddKnownOCSPResponses(params TElOCSPResponse[] Responses)
		{
			foreach (TElOCSPResponse r in Responses)
				if (r != null && r.Basic != null)
				{
					// Only responses with a Basic part are kept, each as a copy.
					TElOCSPResponse c = new TElOCSPResponse();
					c.Assign(r);
					FKnownOCSP.Add(c);
				}
		}

		/// <summary>
		/// Validates Certificate at ValidityMoment. Validity: cvOk when the chain reaches a trusted
		/// (or accepted self-signed) certificate with every check passed, cvInvalid on a failed check,
		/// cvSelfSigned for an untrusted self-signed certificate, cvChainUnvalidated when the chain or
		/// the revocation data is incomplete. Reason gets TSBCertificateValidityReason bits.
		/// </summary>
		public void Validate(TElX509Certificate Certificate, TElCustomCertStorage AdditionalCertificates, bool CompleteChainValidation,
			bool ResetCertificateCache, DateTime ValidityMoment, ref TSBCertificateValidity Validity, ref int Reason)
		{
			// The used lists describe only the most recent Validate call.
			FUsedCertificates.Clear();
			FUsedCRLs.Clear();
			FUsedOCSPResponses.Clear();
			// The pool (known, trusted and additional certificates) is where issuers are searched.
			// The separate trusted set decides where the chain may end.
			TElMemoryCertStorage pool = new TElMemoryCertStorage(null);
			FKnown.ExportTo(pool);
			FTrusted.ExportTo(pool);
			if (AdditionalCertificates != null)
				AdditionalCertificates.ExportTo(pool);
			TElMemoryCertStorage trusted = new TElMemoryCertStorage(null);
			FTrusted.ExportTo(trusted);
			if (UseSystemStorages)
				AddSystemCertificates(pool, trusted);

			bool invalid = false, incomplete = false, reached = false, selfSignedLeaf = false;
			Reason = 0;
			TElX509Certificate cur = Certificate;
			// The depth limit of 32 ends a cycle of certificates that sign each other.
			for (int depth = 0; cur != null && depth < 32; depth++)
			{
				FUsedCertificates.Add(cur, false);
				bool isTrusted = trusted.IndexOf(cur) >= 0;
				// A trusted certificate has its period checked only when
				// CheckValidityPeriodForTrusted is set.
				if (!isTrusted || CheckValidityPeriodForTrusted)
				{
					if (ValidityMoment < cur.ValidFrom)
						Fail(ref invalid, ref Reason, TSBCertificateValidityReason.vrNotYetValid);
					else if (ValidityMoment > cur.ValidTo)
						Fail(ref invalid, ref Reason, TSBCertificateValidityReason.vrExpired);
				}
				// A trusted certificate ends the walk unless complete validation is asked for. In
				// that case the walk goes on to a self-signed certificate.
				if (isTrusted && !CompleteChainValidation && !ForceCompleteChainValidationForTrusted)
				{
					reached = true;
					break;
				}
				// A self-signed certificate always ends the walk. Only an untrusted self-signed
				// certificate at depth 0 gives cvSelfSigned; one found higher up gives
				// cvChainUnvalidated with vrUnknownCA.
				if (cur.IsSignedBy(cur))
				{
					reached = isTrusted || ImplicitlyTrustSelfSignedCertificates;
					selfSignedLeaf = !reached && depth == 0;
					if (!reached)
					{
						Reason |= (int)TSBCertificateValidityReason.vrUnknownCA;
						incomplete = true;
					}
					break;
				}
				TElX509Certificate issuer = FindIssuer(cur, pool);
				if (issuer == null)
				{
					Reason |= (int)TSBCertificateValidityReason.vrUnknownCA;
					incomplete = true;
					break;
				}
				// The issuer must be a CA unless IgnoreCAKeyUsage is set. Its own revocation is
				// checked on the next pass.
				if (!IgnoreCAKeyUsage && !IsCA(issuer))
					Fail(ref invalid, ref Reason, TSBCertificateValidityReason.vrCAUnauthorized);
				// Trusted certificates are never checked for revocation.
				if (!isTrusted)
					CheckRevocation(cur, issuer, ValidityMoment, ref invalid, ref incomplete, ref Reason);
				// Without ValidateInvalidCertificates the walk stops at the first failure, so the
				// used lists stay partial.
				if (invalid && !ValidateInvalidCertificates)
					break;
				cur = issuer;
			}
			// Precedence: invalid, then self-signed leaf, then incomplete or unreached, and only
			// then cvOk.
			if (invalid)
				Validity = TSBCertificateValidity.cvInvalid;
			else if (selfSignedLeaf)
				Validity = TSBCertificateValidity.cvSelfSigned;
			else if (!reached || incomplete)
				Validity = TSBCertificateValidity.cvChainUnvalidated;
			else
				Validity = TSBCertificateValidity.cvOk;
		}

		private static void Fail(ref bool Invalid, ref int Reason, TSBCertificateValidityReason Bit)
		{
			Invalid = true;
			Reason |= (int)Bit;
		}

		private TElX509Certificate FindIssuer(TElX509Certificate Cert, TElCustomCertStorage Pool)
		{
			// SameAs keeps a certificate from being its own issuer. The first match in pool order
			// wins, and the event is raised only when none is found.
			for (int i = 0; i < Pool.Count; i++)
				if (!Pool[i].SameAs(Cert) && Cert.IsSignedBy(Pool[i]))
					return Pool[i];
			TElX509Certificate ca = null;
			if (OnCACertificateNeeded != null)
				OnCACertificateNeeded(this, Cert, ref ca);
			// A certificate from the event is used only if it verifies Cert's signature.
			return ca != null && Cert.IsSignedBy(ca) ? ca : null;
		}

		private static bool IsCA(TElX509Certificate Cert)
		{
			var c = Cert.BCCertificate;
			// A v3 certificate must carry the CA basic constraint, while older versions skip this
			// test. Bit 5 is keyCertSign. Without a key usage extension, the certificate is
			// accepted.
			if (c.Version >= 3 && c.GetBasicConstraints() < 0)
				return false;
			bool[] ku = c.GetKeyUsage();
			return ku == null || ku.Length > 5 && ku[5];
		}

		private void CheckRevocation(TElX509Certificate Cert, TElX509Certificate Issuer, DateTime Moment,
			ref bool Invalid, ref bool Incomplete, ref int Reason)
		{
			// OCSP is tried first. The CRLs are consulted only when no OCSP response answered.
			bool byOCSP = false, byCRL = false;
			if (CheckOCSP)
				foreach (TElOCSPResponse r in FKnownOCSP)
				{
					// A null status means this response does not cover the certificate. A status
					// time not later than Moment counts as revoked.
					DateTime? st = r.CertificateStatus(Cert, Issuer);
					if (st == null || !ResponseSignedFor(r, Issuer))
						continue;
					byOCSP = true;
					if (FUsedOCSPResponses.IndexOf(r) < 0)
						FUsedOCSPResponses.Add(r);
					if (st.Value <= Moment)
						Fail(ref Invalid, ref Reason, TSBCertificateValidityReason.vrRevoked);
					// The first usable response decides.
					break;
				}
			if (CheckCRL && !byOCSP)
				for (int i = 0; i < FKnownCRLs.Count; i++)
				{
					TElCertificateRevocationList crl = FKnownCRLs[i];
					// The CRL must name the issuer, be issued by Moment and be signed by the
					// issuer's key. The first such CRL in storage order decides, even if a later
					// one is newer.
					if (!SBRDN.__Global.NonstrictCompareRDNAsStrings(crl.Issuer, Issuer.SubjectRDN) || crl.ThisUpdate > Moment || !crl.IsSignedBy(Issuer))
						continue;
					byCRL = true;
					FUsedCRLs.Add(crl);
					DateTime? when = crl.RevocationDate(Cert);
					// A revocation dated after Moment does not count.
					if (when != null && when.Value <= Moment)
						Fail(ref Invalid, ref Reason, TSBCertificateValidityReason.vrRevoked);
					break;
				}
			if (byOCSP || byCRL)
				return;
			var c = Cert.BCCertificate;
			bool hasCDP = c.GetExtensionValue(X509Extensions.CrlDistributionPoints) != null;
			bool hasOCSP = c.GetExtensionValue(X509Extensions.AuthorityInfoAccess) != null;
			// && binds before ||. MandatoryRevocationCheck alone makes every unchecked non-trusted
			// certificate incomplete, and both NotVerified bits are always set together.
			if (MandatoryRevocationCheck || MandatoryCRLCheck && CheckCRL && hasCDP || MandatoryOCSPCheck && CheckOCSP && hasOCSP)
			{
				Incomplete = true;
				Reason |= (int)(TSBCertificateValidityReason.vrCRLNotVerified | TSBCertificateValidityReason.vrOCSPNotVerified);
			}
		}

		/// <summary>Signed by the CA itself, or by a responder certificate the CA issued.</summary>
		private static bool ResponseSignedFor(TElOCSPResponse Response, TElX509Certificate Issuer)
		{
			if (Response.IsSignedBy(Issuer))
				return true;
			// The response may carry its responder's certificates. It is accepted when one of them
			// was issued by the CA and signed the response.
			foreach (byte[] der in Response.CertificatesDER())
			{
				TElX509Certificate rc = new TElX509Certificate(null);
				rc.LoadFromBuffer(der, 0, der.Length);
				if (rc.IsSignedBy(Issuer) && Response.IsSignedBy(rc))
					return true;
			}
			return false;
		}

		private void AddSystemCertificates(TElCustomCertStorage Pool, TElCustomCertStorage Trusted)
		{
			// Reads the Root and intermediate CA stores of the user and the machine. Only Root
			// certificates become trusted, and only without IgnoreSystemTrust.
			foreach (var loc in new[] { System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser, System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine })
				foreach (var name in new[] { System.Security.Cryptography.X509Certificates.StoreName.Root, System.Security.Cryptography.X509Certificates.StoreName.CertificateAuthority })
				{
					try
					{
						using (var store = new System.Security.Cryptography.X509Certificates.X509Store(name, loc))
						{
							store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
							foreach (var x in store.Certificates)
							{
								TElX509Certificate c = new TElX509Certificate(null);
								byte[] der = x.RawData;
								c.LoadFromBuffer(der, 0, der.Length);
								// IndexOf keeps a certificate found in several stores from being
								// added twice.
								if (Pool.IndexOf(c) < 0)
									Pool.Add(c, false);
								if (!IgnoreSystemTrust && name == System.Security.Cryptography.X509Certificates.StoreName.Root && Trusted.IndexOf(c) < 0)
									Trusted.Add(c, false);
							}
						}
					}
					catch (Exception)
					{
						// an unreadable system store adds nothing
					}
				}
		}
	}
}
