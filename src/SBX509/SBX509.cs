using System;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using SBCryptoProv;
using SBPublicKeyCrypto;
using SBRDN;
using SBUtils;

namespace SBX509
{
	/// <summary>
	/// The values are single bits, so Included in TElCertificateExtensions can hold both at once; 3
	/// means both key identifier extensions are present.
	/// </summary>
	[ComVisible(true)]
	[Flags]
	public enum TSBCertificateExtensionFlag
	{
		ceAuthorityKeyIdentifier = 1,
		ceSubjectKeyIdentifier = 2
	}

	[ComVisible(true)]
	public class EElX509Error : ESecureBlackboxError
	{
		public EElX509Error(string Message) : base(Message)
		{
		}
	}

	[ComVisible(true)]
	public class TElSubjectKeyIdentifierCertificateExtension
	{
		/// <summary>
		/// Stays empty when the certificate has no subject key identifier extension.
		/// </summary>
		public byte[] KeyIdentifier = SBUtils.__Global.EmptyArray;
	}

	/// <summary>The extensions read from a certificate; Included holds TSBCertificateExtensionFlag bits.</summary>
	[ComVisible(true)]
	public class TElCertificateExtensions
	{
		public int Included;
		public readonly TElSubjectKeyIdentifierCertificateExtension SubjectKeyIdentifier = new TElSubjectKeyIdentifierCertificateExtension();
	}

	/// <summary>An X.509 certificate parsed with BouncyCastle, with its public (and optional secret) key material.</summary>
	[ComVisible(true)]
	public class TElX509Certificate : TSBComponentBase
	{
		private X509Certificate FCert;
		private byte[] FBinary = SBUtils.__Global.EmptyArray;
		private TElPublicKeyMaterial FKeyMaterial;
		private readonly TElRelativeDistinguishedName FIssuerRDN = new TElRelativeDistinguishedName();
		private readonly TElRelativeDistinguishedName FSubjectRDN = new TElRelativeDistinguishedName();
		private TElCertificateExtensions FExtensions = new TElCertificateExtensions();
		/// <summary>
		/// Holds SB_CERT_ALGORITHM_UNKNOWN until a certificate is loaded, and again after loading
		/// one whose key algorithm LoadKey does not list.
		/// </summary>
		private int FPublicKeyAlgorithm = SB_CERT_ALGORITHM_UNKNOWN;

		public const int SB_CERT_ALGORITHM_UNKNOWN = 0xFFFF;

		public TElX509Certificate(TSBComponentBase Owner) : base(Owner)
		{
		}

		public TElCustomCryptoProviderManager CryptoProviderManager { get; set; }

		public byte[] CertificateBinary
		{
			get { return FBinary; }
		}

		public int CertificateSize
		{
			get { return FBinary.Length; }
		}

		public TElRelativeDistinguishedName IssuerRDN
		{
			get { return FIssuerRDN; }
		}

		public TElRelativeDistinguishedName SubjectRDN
		{
			get { return FSubjectRDN; }
		}

		/// <summary>The serial number's DER content bytes.</summary>
		public byte[] SerialNumber
		{
			get { return FCert == null ? SBUtils.__Global.EmptyArray : FCert.SerialNumber.ToByteArray(); }
		}

		/// <summary>0 RSA, 11 RSA-PSS, 12 RSA-OAEP, 4 DSA, 23 GOST R 34.10-94, 24 GOST R 34.10-2001.</summary>
		public int PublicKeyAlgorithm
		{
			get { return FPublicKeyAlgorithm; }
		}

		public TElPublicKeyMaterial KeyMaterial
		{
			get { return FKeyMaterial; }
		}

		public bool PrivateKeyExists
		{
			get { return FKeyMaterial != null && FKeyMaterial.SecretKey; }
		}

		public TElCertificateExtensions Extensions
		{
			get { return FExtensions; }
		}

		internal DateTime ValidFrom
		{
			// Valid only after a load; before it FCert is null.
			get { return FCert.NotBefore.ToUniversalTime(); }
		}

		internal DateTime ValidTo
		{
			get { return FCert.NotAfter.ToUniversalTime(); }
		}

		internal X509Certificate BCCertificate
		{
			get { return FCert; }
		}

		public void LoadFromBuffer(byte[] Buffer, int StartIndex, int Count)
		{
			byte[] data = SBUtils.__Global.Copy(Buffer, StartIndex, Count);
			X509Certificate cert;
			try
			{
				// Every parse failure becomes EElX509Error, and fields are assigned only after
				// parsing succeeds, so a failed load leaves the previous certificate in place.
				cert = new X509Certificate(X509CertificateStructure.GetInstance(Asn1Object.FromByteArray(data)));
			}
			catch (Exception e)
			{
				throw new EElX509Error("Invalid certificate data: " + e.Message);
			}
			FCert = cert;
			// Stored from BouncyCastle's re-encoding rather than the input slice, so
			// CertificateBinary, Hash and SameAs all work on that encoding.
			FBinary = cert.GetEncoded();
			FIssuerRDN.LoadFromName(cert.IssuerDN);
			FSubjectRDN.LoadFromName(cert.SubjectDN);
			// A fresh object, so flags and the identifier from a previously loaded certificate do
			// not carry over.
			FExtensions = new TElCertificateExtensions();
			Asn1OctetString ski = cert.GetExtensionValue(X509Extensions.SubjectKeyIdentifier);
			if (ski != null)
			{
				FExtensions.Included |= (int)TSBCertificateExtensionFlag.ceSubjectKeyIdentifier;
				// GetExtensionValue returns the extension's outer OCTET STRING, whose content is
				// the DER of the inner OCTET STRING, so it is parsed again to reach the bare
				// identifier bytes.
				FExtensions.SubjectKeyIdentifier.KeyIdentifier = Asn1OctetString.GetInstance(ski.GetOctets()).GetOctets();
			}
			// Only the presence of the authority key identifier is recorded; its value is not
			// kept.
			if (cert.GetExtensionValue(X509Extensions.AuthorityKeyIdentifier) != null)
				FExtensions.Included |= (int)TSBCertificateExtensionFlag.ceAuthorityKeyIdentifier;
			// Replaces FKeyMaterial, so a secret key attached to a previously loaded certificate
			// is dropped.
			LoadKey(cert);
		}

		private void LoadKey(X509Certificate Cert)
		{
			SubjectPublicKeyInfo spki = Cert.CertificateStructure.SubjectPublicKeyInfo;
			DerObjectIdentifier alg = spki.Algorithm.Algorithm;
			TElPublicKeyMaterial km;
			if (alg.Equals(PkcsObjectIdentifiers.RsaEncryption))
				FPublicKeyAlgorithm = 0;
			else if (alg.Equals(PkcsObjectIdentifiers.IdRsassaPss))
				FPublicKeyAlgorithm = 11;
			else if (alg.Equals(PkcsObjectIdentifiers.IdRsaesOaep))
				FPublicKeyAlgorithm = 12;
			else if (alg.Equals(X9ObjectIdentifiers.IdDsa))
				FPublicKeyAlgorithm = 4;
			else if (alg.Equals(CryptoProObjectIdentifiers.GostR3410x94))
				FPublicKeyAlgorithm = 23;
			else if (alg.Equals(CryptoProObjectIdentifiers.GostR3410x2001))
				FPublicKeyAlgorithm = 24;
			else
				FPublicKeyAlgorithm = SB_CERT_ALGORITHM_UNKNOWN;
			switch (FPublicKeyAlgorithm)
			{
				// RSA, RSA-PSS and RSA-OAEP keys share the RSA key material class; only
				// PublicKeyAlgorithm tells them apart.
				case 0: case 11: case 12: km = new TElRSAKeyMaterial(CryptoProviderManager, null); break;
				case 4: km = new TElDSAKeyMaterial(CryptoProviderManager, null); break;
				case 23: km = new TElGOST94KeyMaterial(CryptoProviderManager, null); break;
				case 24: km = new TElGOST2001KeyMaterial(CryptoProviderManager, null); break;
				default: km = null; break;
			}
			if (km != null)
			{
				try
				{
					km.SetKeys(PublicKeyFactory.CreateKey(spki), null);
				}
				catch (Exception)
				{
					// A key BouncyCastle cannot decode leaves KeyMaterial null without failing the
					// load, while PublicKeyAlgorithm still holds the recognised code.
					km = null;
				}
			}
			FKeyMaterial = km;
		}

		/// <summary>Attaches the secret key (PKCS#8 or PKCS#1 DER) of this certificate's public key.</summary>
		public void LoadKeyFromBuffer(byte[] Buffer, int StartIndex, int Count)
		{
			if (FKeyMaterial == null)
				throw new EElX509Error("The certificate has no supported public key");
			// Activator.CreateInstance needs a public parameterless constructor on the concrete
			// key material type; this instance is built without the CryptoProviderManager that
			// LoadKey passes.
			TElPublicKeyMaterial km = (TElPublicKeyMaterial)Activator.CreateInstance(FKeyMaterial.GetType());
			km.LoadSecret(Buffer, StartIndex, Count);
			// FKeyMaterial is replaced only after the public parameters match, so a rejected key
			// leaves the public-only material unchanged.
			if (km.PublicParams == null || !km.PublicParams.Equals(FKeyMaterial.PublicParams))
				throw new EElX509Error("The key does not match the certificate");
			FKeyMaterial = km;
		}

		/// <summary>Copies the certificate into Dest, with the secret key when CopyPrivateKey.</summary>
		public void Clone(TElX509Certificate Dest, bool CopyPrivateKey)
		{
			Dest.LoadFromBuffer(FBinary, 0, FBinary.Length);
			// Dest parses the same bytes, so when this certificate has a secret key, Dest's key
			// material is of the same type.
			if (CopyPrivateKey && PrivateKeyExists)
				Dest.FKeyMaterial.Assign(FKeyMaterial);
		}

		public TMessageDigest160 GetHashSHA1()
		{
			return SBUtils.__Global.BinaryToDigest160(Hash(SBConstants.__Global.SB_ALGORITHM_DGST_SHA1));
		}

		public TMessageDigest128 GetHashMD5()
		{
			return SBUtils.__Global.BinaryToDigest128(Hash(SBConstants.__Global.SB_ALGORITHM_DGST_MD5));
		}

		/// <summary>The digest of the DER certificate with an SB_ALGORITHM_DGST_* algorithm.</summary>
		internal byte[] Hash(int Algorithm)
		{
			using (SBHashFunction.TElHashFunction h = new SBHashFunction.TElHashFunction(Algorithm, (TElCPParameters)null))
			{
				h.Update(FBinary, 0, FBinary.Length);
				return h.Finish();
			}
		}

		/// <summary>True when Issuer's key verifies this certificate's signature.</summary>
		internal bool IsSignedBy(TElX509Certificate Issuer)
		{
			// Returns false rather than throwing when either certificate has not been loaded.
			if (FCert == null || Issuer == null || Issuer.FCert == null)
				return false;
			try
			{
				FCert.Verify(Issuer.FCert.GetPublicKey());
				return true;
			}
			catch (Exception)
			{
				// Any failure, including an unsupported signature algorithm, is reported as false.
				return false;
			}
		}

		internal bool SameAs(TElX509Certificate Other)
		{
			return Other != null && SBUtils.__Global.CompareContent(FBinary, Other.FBinary);
		}
	}
}
