using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using SBCertValidator;
using SBCRL;
using SBCRLStorage;
using SBCustomCertStorage;
using SBOCSPClient;
using SBPublicKeyCrypto;
using SBTSPClient;
using SBX509;
using Xunit;
using C = SBConstants.__Global;
using BcCert = Org.BouncyCastle.X509.X509Certificate;

namespace Security.Tests
{
	/// <summary>Keys, certificates, CRLs and OCSP responses the PKI tests make with BouncyCastle.</summary>
	static class PkiFixture
	{
		/// <summary>
		/// One shared Now, so certificate, CRL and OCSP times all relate to the same instant.
		/// </summary>
		public static readonly SecureRandom Rnd = new SecureRandom();
		public static readonly DateTime Now = DateTime.UtcNow;

		public static AsymmetricCipherKeyPair RsaPair()
		{
			var g = new RsaKeyPairGenerator();
			g.Init(new KeyGenerationParameters(Rnd, 1024));
			return g.GenerateKeyPair();
		}

		public static readonly AsymmetricCipherKeyPair CaKey = RsaPair(), LeafKey = RsaPair();
		public static readonly BcCert Ca = Make("CN=Test CA,O=Pki Tests", CaKey.Public, "CN=Test CA,O=Pki Tests", CaKey.Private, 1, true, null);
		public static readonly BcCert Leaf = Make("CN=Signer,O=Pki Tests,C=DE", LeafKey.Public, "CN=Test CA,O=Pki Tests", CaKey.Private, 0x1234, false, null);

		public static BcCert Make(string Subject, AsymmetricKeyParameter Pub, string Issuer, AsymmetricKeyParameter IssuerKey,
			long Serial, bool CA, KeyPurposeID Usage)
		{
			var g = new X509V3CertificateGenerator();
			g.SetSerialNumber(BigInteger.ValueOf(Serial));
			g.SetSubjectDN(new X509Name(Subject));
			g.SetIssuerDN(new X509Name(Issuer));
			g.SetNotBefore(Now.AddDays(-1));
			g.SetNotAfter(Now.AddDays(30));
			g.SetPublicKey(Pub);
			// The last identifier byte is the low byte of the serial, so serial 0x1234 gives {1,
			// 2, 3, 0x34}.
			g.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifier(new byte[] { 1, 2, 3, (byte)Serial }));
			if (CA)
				g.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
			if (Usage != null)
				g.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(Usage));
			return g.Generate(new Asn1SignatureFactory("SHA256WithRSA", IssuerKey));
		}

		public static TElX509Certificate El(BcCert Cert)
		{
			var c = new TElX509Certificate(null);
			byte[] der = Cert.GetEncoded();
			c.LoadFromBuffer(der, 0, der.Length);
			return c;
		}

		public static byte[] Pkcs8(AsymmetricKeyParameter Key)
		{
			return PrivateKeyInfoFactory.CreatePrivateKeyInfo(Key).GetDerEncoded();
		}

		/// <summary>
		/// With no arguments this yields a valid CRL from the CA that revokes nothing. Entries are
		/// dated 30 minutes ago, inside the CRL's update window.
		/// </summary>
		public static TElCertificateRevocationList Crl(params BigInteger[] Revoked)
		{
			var g = new X509V2CrlGenerator();
			g.SetIssuerDN(Ca.SubjectDN);
			g.SetThisUpdate(Now.AddHours(-1));
			g.SetNextUpdate(Now.AddDays(1));
			g.AddExtension(X509Extensions.CrlNumber, false, new CrlNumber(BigInteger.ValueOf(7)));
			foreach (var s in Revoked)
				g.AddCrlEntry(s, Now.AddMinutes(-30), CrlReason.KeyCompromise);
			var crl = new TElCertificateRevocationList(null);
			crl.LoadFromBuffer(g.Generate(new Asn1SignatureFactory("SHA256WithRSA", CaKey.Private)).GetEncoded());
			return crl;
		}

		public static byte[] Ocsp(CertificateStatus Status)
		{
			var g = new BasicOcspRespGenerator(new RespID(Ca.SubjectDN));
			// The response is about Leaf's serial, identified through the CA's name and key hashed
			// with SHA-1.
			g.AddResponse(new CertificateID(CertificateID.DigestSha1, Ca, Leaf.SerialNumber), Status);
			var basic = g.Generate(new Asn1SignatureFactory("SHA256WithRSA", CaKey.Private), null, Now);
			return new OCSPRespGenerator().Generate(OCSPRespGenerator.Successful, basic).GetEncoded();
		}
	}

	public class PkiKeyTests
	{
		static readonly byte[] Hash = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("signed info"));

		static byte[] Call(TElPublicKeyCrypto c, int op, byte[] input)
		{
			byte[] o = new byte[0];
			int n = 0;
			// The first pass runs with an empty buffer and only reports the needed size in n; the
			// second fills the resized buffer. The final Resize trims to the length actually
			// written.
			for (int i = 0; i < 2; i++)
			{
				if (op == 0) c.SignDetached(input, 0, input.Length, ref o, 0, ref n);
				else if (op == 1) c.Encrypt(input, 0, input.Length, ref o, 0, ref n);
				else c.Decrypt(input, 0, input.Length, ref o, 0, ref n);
				Array.Resize(ref o, n);
			}
			return o;
		}

		[Fact]
		public void RsaSignatureAndKeyTransportAgreeWithDotNet()
		{
			using (var net = new RSACryptoServiceProvider(1024))
			{
				var bcPair = DotNetUtilities.GetRsaKeyPair(net.ExportParameters(true));
				var km = new TElRSAKeyMaterial();
				byte[] p8 = PkiFixture.Pkcs8(bcPair.Private);
				km.LoadSecret(p8, 0, p8.Length);
				var rsa = new TElRSAPublicKeyCrypto(8, null, null) { KeyMaterial = km, InputIsHash = true, CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1 };
				byte[] sig = Call(rsa, 0, Hash);
				// PKCS#1 v1.5 signatures are deterministic, so the bytes must equal .NET's
				// exactly.
				Assert.Equal(net.SignHash(Hash, CryptoConfig.MapNameToOID("SHA256")), sig);

				// public part only, as the key info reads it: modulus and exponent into a SubjectPublicKeyInfo
				var pub = new TElRSAKeyMaterial();
				byte[] spki = null;
				int len = 0;
				// A call with a buffer too small returns false and sets len to the size needed.
				Assert.False(SBRSA.__Global.EncodePublicKey(km.PublicModulus, km.PublicExponent, C.SB_OID_RSAENCRYPTION, ref spki, ref len, false));
				spki = new byte[len];
				Assert.True(SBRSA.__Global.EncodePublicKey(km.PublicModulus, km.PublicExponent, C.SB_OID_RSAENCRYPTION, ref spki, ref len, false));
				pub.LoadPublic(spki, 0, len);
				Assert.False(pub.SecretKey);
				var ver = new TElRSAPublicKeyCrypto(8, null, null) { KeyMaterial = pub, InputIsHash = true };
				Assert.Equal(TSBPublicKeyVerificationResult.pkvrSuccess, ver.VerifyDetached(Hash, 0, Hash.Length, sig, 0, sig.Length));
				sig[5] ^= 1;
				Assert.Equal(TSBPublicKeyVerificationResult.pkvrInvalidSignature, ver.VerifyDetached(Hash, 0, Hash.Length, sig, 0, sig.Length));

				byte[] key = Encoding.ASCII.GetBytes("0123456789abcdef");
				// OAEP output is randomised, so it is checked by letting .NET decrypt it (true
				// selects OAEP).
				var enc = new TElRSAPublicKeyCrypto(null, null) { KeyMaterial = pub, CryptoType = TSBRSAPublicKeyCryptoType.rsapktOAEP };
				Assert.Equal(key, net.Decrypt(Call(enc, 1, key), true));
				var dec = new TElRSAPublicKeyCrypto(null, null) { KeyMaterial = km, CryptoType = TSBRSAPublicKeyCryptoType.rsapktPKCS1 };
				Assert.Equal(key, Call(dec, 2, net.Encrypt(key, false)));
				// Material holding only the public part cannot decrypt and must throw.
				Assert.Throws<EElPublicKeyCryptoError>(() => Call(new TElRSAPublicKeyCrypto(null, null) { KeyMaterial = pub }, 2, net.Encrypt(key, false)));
			}
		}

		[Fact]
		public void DsaSignaturesAgreeWithDotNet()
		{
			byte[] sha1 = SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes("signed info"));
			using (var net = new DSACryptoServiceProvider(1024))
			{
				DSAParameters p = net.ExportParameters(true);
				var pub = new TElDSAKeyMaterial();
				pub.ImportPublicKey(p.P, 0, p.P.Length, p.Q, 0, p.Q.Length, p.G, 0, p.G.Length, p.Y, 0, p.Y.Length);
				Assert.Equal(160, pub.QBits);
				var dsa = new TElDSAPublicKeyCrypto(5, null, null) { KeyMaterial = pub, InputIsHash = true };

				// .NET returns r and s as fixed 20-byte halves (160-bit Q), while the library
				// reads a DER-encoded pair.
				byte[] rs = net.CreateSignature(sha1), der = new byte[0];
				int n = 0;
				SBUtils.__Global.EncodeDSASignature(rs.Take(0, 20), rs.Take(20, 20), ref der, ref n);
				der = new byte[n];
				Assert.True(SBUtils.__Global.EncodeDSASignature(rs.Take(0, 20), rs.Take(20, 20), ref der, ref n));
				Assert.Equal(TSBPublicKeyVerificationResult.pkvrSuccess, dsa.VerifyDetached(sha1, 0, 20, der, 0, n));

				var sec = new TElDSAKeyMaterial();
				byte[] p8 = PkiFixture.Pkcs8(DotNetUtilities.GetDsaKeyPair(p).Private);
				sec.LoadSecret(p8, 0, p8.Length);
				dsa.KeyMaterial = sec;
				byte[] sig = new byte[0];
				dsa.SignDetached(sha1, 0, 20, ref sig, 0, ref n);
				sig = new byte[n];
				dsa.SignDetached(sha1, 0, 20, ref sig, 0, ref n);
				byte[] r = new byte[0], s = new byte[0];
				int rl = 0, sl = 0;
				Assert.False(SBUtils.__Global.DecodeDSASignature(sig, ref r, ref rl, ref s, ref sl));
				r = new byte[rl];
				s = new byte[sl];
				Assert.True(SBUtils.__Global.DecodeDSASignature(sig, ref r, ref rl, ref s, ref sl));
				byte[] fixedRS = new byte[40];
				// The decoded r and s may be shorter than 20 bytes, so they are right-aligned. For
				// example, rl = 19 is copied to offset 1 with a leading zero.
				Array.Copy(r, 0, fixedRS, 20 - rl, rl);
				Array.Copy(s, 0, fixedRS, 40 - sl, sl);
				Assert.True(net.VerifySignature(sha1, fixedRS));
			}
		}
		[Fact]
		public void Gost2001SignatureIsSThenRAndVerifiesFromRawKey()
		{
			var oid = new DerObjectIdentifier("1.2.643.2.2.35.1");
			var dom = new ECGost3410Parameters(new ECNamedDomainParameters(oid, Org.BouncyCastle.Asn1.CryptoPro.ECGost3410NamedCurves.GetByOid(oid)),
				oid, new DerObjectIdentifier("1.2.643.2.2.30.1"), null);
			var g = new ECKeyPairGenerator();
			g.Init(new ECKeyGenerationParameters(dom, PkiFixture.Rnd));
			var pair = g.GenerateKeyPair();
			var sec = new TElGOST2001KeyMaterial();
			byte[] p8 = PkiFixture.Pkcs8(pair.Private);
			sec.LoadSecret(p8, 0, p8.Length);
			// The parameter set read from the key must be CryptoPro A, which the key was generated
			// on.
			Assert.Equal(C.SB_OID_EC_GOST_CP_A, sec.ParamSet);
			byte[] hash = new byte[32];
			PkiFixture.Rnd.NextBytes(hash);
			byte[] sig = Call(new TElGOST2001PublicKeyCrypto(null, null) { KeyMaterial = sec, InputIsHash = true }, 0, hash);
			var bc = new Org.BouncyCastle.Crypto.Signers.ECGost3410Signer();
			bc.Init(false, pair.Public);
			// The library puts s in the first 32 bytes and r in the last; the BouncyCastle
			// verifier takes r first.
			Assert.True(bc.VerifySignature(hash, new BigInteger(1, sig.Take(32, 32)), new BigInteger(1, sig.Take(0, 32))));

			var pub = new TElGOST2001KeyMaterial();
			// Q is the raw 64-byte public point, loaded without any ASN.1 wrapping.
			pub.LoadPublic(sec.Q, 0, 64);
			var ver = new TElGOST2001PublicKeyCrypto(null, null) { KeyMaterial = pub, InputIsHash = true };
			Assert.Equal(TSBPublicKeyVerificationResult.pkvrSuccess, ver.VerifyDetached(hash, 0, 32, sig, 0, sig.Length));
			hash[0] ^= 1;
			Assert.Equal(TSBPublicKeyVerificationResult.pkvrInvalidSignature, ver.VerifyDetached(hash, 0, 32, sig, 0, sig.Length));
		}
	}

	static class Bytes
	{
		public static byte[] Take(this byte[] B, int Index, int Count)
		{
			return SBUtils.__Global.Copy(B, Index, Count);
		}
	}

	public class PkiCertificateTests
	{
		[Fact]
		public void CertificateLoadsNamesSerialHashesAndKey()
		{
			TElX509Certificate c = PkiFixture.El(PkiFixture.Leaf);
			var net = new System.Security.Cryptography.X509Certificates.X509Certificate2(PkiFixture.Leaf.GetEncoded());
			// Three RDN entries in DN order: CN at index 0, O, then C at index 2.
			Assert.Equal(3, c.SubjectRDN.Count);
			Assert.Equal("Signer", SBRDN.__Global.GetRDNStringValue(c.SubjectRDN, 0));
			Assert.Equal(SBUtils.__Global.SB_CERT_OID_COUNTRY, c.SubjectRDN.get_OIDs(2));
			Assert.True(SBRDN.__Global.NonstrictCompareRDNAsStrings(c.IssuerRDN, PkiFixture.El(PkiFixture.Ca).SubjectRDN));
			Assert.False(SBRDN.__Global.NonstrictCompareRDNAsStrings(c.IssuerRDN, c.SubjectRDN));
			// Serial 0x1234 comes back as its two big-endian bytes.
			Assert.Equal(new byte[] { 0x12, 0x34 }, c.SerialNumber);
			Assert.Equal(net.GetCertHash(), SBUtils.__Global.DigestToBinary160(c.GetHashSHA1()));
			Assert.Equal(MD5.Create().ComputeHash(net.RawData), SBUtils.__Global.DigestToBinary128(c.GetHashMD5()));
			Assert.Equal(0, c.PublicKeyAlgorithm);
			Assert.Equal(((RsaKeyParameters)PkiFixture.LeafKey.Public).Modulus.ToByteArrayUnsigned(), ((TElRSAKeyMaterial)c.KeyMaterial).PublicModulus);
			// Masks only the subject key identifier flag bit to show the extension was parsed.
			Assert.Equal((int)TSBCertificateExtensionFlag.ceSubjectKeyIdentifier, c.Extensions.Included & 2);
			Assert.Equal(new byte[] { 1, 2, 3, 0x34 }, c.Extensions.SubjectKeyIdentifier.KeyIdentifier);
			Assert.False(c.PrivateKeyExists);
			byte[] p8 = PkiFixture.Pkcs8(PkiFixture.LeafKey.Private);
			c.LoadKeyFromBuffer(p8, 0, p8.Length);
			Assert.True(c.PrivateKeyExists);
			byte[] other = PkiFixture.Pkcs8(PkiFixture.CaKey.Private);
			// A private key that does not match the certificate's public key is rejected.
			Assert.Throws<EElX509Error>(() => c.LoadKeyFromBuffer(other, 0, other.Length));
			// A truncated SEQUENCE must raise an error rather than yield an empty certificate.
			Assert.Throws<EElX509Error>(() => new TElX509Certificate(null).LoadFromBuffer(new byte[] { 48, 1, 2 }, 0, 3));
		}

		[Fact]
		public void StorageFindsChainsAndLookups()
		{
			var st = new TElMemoryCertStorage(null);
			st.Add(PkiFixture.El(PkiFixture.Ca), false);
			st.Add(PkiFixture.El(PkiFixture.Leaf), false);
			Assert.Equal(1, st.ChainCount);
			Assert.Equal(1, st.get_Chains(0));
			var look = new TElCertificateLookup(null)
			{
				Criteria = (int)(TSBCertificateLookupCriteria.clcMatchSubjectPart | TSBCertificateLookupCriteria.clcMatchSerialNumber | TSBCertificateLookupCriteria.clcMatchCertificateHash),
				SerialNumber = new byte[] { 0, 0x12, 0x34 },
				CertificateHash = SHA256.Create().ComputeHash(PkiFixture.Leaf.GetEncoded()),
				CertificateHashAlgorithm = C.SB_ALGORITHM_DGST_SHA256
			};
			// The issuer to match is the CA's subject, taken from the first stored certificate.
			look.IssuerRDN.Assign(st[0].SubjectRDN);
			Assert.Equal(1, st.FindFirst(look));
			look.CertificateHash = new byte[32];
			// All criteria must hold, so a wrong hash alone causes a miss.
			Assert.Equal(-1, st.FindFirst(look));
			Assert.Equal(0, st.FindByHashSHA1(st[0].GetHashSHA1()));
		}
	}

	public class PkiRevocationTests
	{
		static TSBCertificateValidity Validate(TElX509CertificateValidator v, out int reason)
		{
			var trusted = new TElMemoryCertStorage(null);
			trusted.Add(PkiFixture.El(PkiFixture.Ca), false);
			// Only the CA is trusted; revocation data is added per test.
			v.AddTrustedCertificates(trusted);
			var res = TSBCertificateValidity.cvChainUnvalidated;
			reason = 0;
			v.Validate(PkiFixture.El(PkiFixture.Leaf), null, false, false, DateTime.UtcNow, ref res, ref reason);
			return res;
		}

		[Fact]
		public void CrlRoundTripAndValidation()
		{
			TElCertificateRevocationList crl = PkiFixture.Crl(BigInteger.ValueOf(0x1234));
			byte[] buf = null;
			int n = 0;
			// Size probe, as in Call: false with n set to the length needed.
			Assert.False(crl.SaveToBuffer(ref buf, ref n));
			buf = new byte[n];
			Assert.True(crl.SaveToBuffer(ref buf, ref n));
			var copy = new TElCertificateRevocationList(null);
			copy.LoadFromBuffer(buf);
			Assert.True(copy.SameCRL(crl, true));
			Assert.Equal(7, copy.Extensions.CRLNumber.Number);
			Assert.Equal("Test CA", SBRDN.__Global.GetRDNStringValue(copy.Issuer, 0));
			Assert.Throws<EElCRLError>(() => copy.LoadFromBuffer(new byte[] { 1, 2 }));

			int reason;
			// Without any CRL or OCSP data the chain cannot be fully checked and stays
			// unvalidated.
			Assert.Equal(TSBCertificateValidity.cvChainUnvalidated, Validate(new TElX509CertificateValidator(), out reason));
			var v = new TElX509CertificateValidator();
			var crls = new TElMemoryCRLStorage();
			crls.Add(crl);
			v.AddKnownCRLs(crls);
			Assert.Equal(TSBCertificateValidity.cvInvalid, Validate(v, out reason));
			Assert.Equal((int)TSBCertificateValidityReason.vrRevoked, reason & (int)TSBCertificateValidityReason.vrRevoked);
			Assert.Equal(1, v.UsedCRLs.Count);
			v = new TElX509CertificateValidator();
			crls.Clear();
			crls.Add(PkiFixture.Crl());
			v.AddKnownCRLs(crls);
			Assert.Equal(TSBCertificateValidity.cvOk, Validate(v, out reason));
			// Both the leaf and the CA count as used certificates in a successful validation.
			Assert.Equal(2, v.UsedCertificates.Count);
		}

		[Fact]
		public void OcspRoundTripAndValidation()
		{
			byte[] data = PkiFixture.Ocsp(CertificateStatus.Good);
			var r = new TElOCSPResponse();
			Assert.Equal(0, r.Load(data, 0, data.Length));
			Assert.Equal("Test CA", SBRDN.__Global.GetRDNStringValue(r.ResponderID.Name, 0));
			byte[] buf = null;
			int n = 0;
			r.Save(ref buf, 0, ref n);
			buf = new byte[n];
			Assert.True(r.Save(ref buf, 0, ref n));
			// Re-encoding reproduces the loaded response byte for byte.
			Assert.Equal(data, buf);
			var copy = new TElOCSPResponse();
			copy.Assign(r);
			Assert.True(copy.EqualsTo(r));

			var v = new TElX509CertificateValidator();
			v.AddKnownOCSPResponses(r);
			int reason;
			Assert.Equal(TSBCertificateValidity.cvOk, Validate(v, out reason));
			Assert.Single(v.UsedOCSPResponses);
			byte[] revoked = PkiFixture.Ocsp(new RevokedStatus(PkiFixture.Now.AddHours(-2), CrlReason.KeyCompromise));
			r.Load(revoked, 0, revoked.Length);
			// Assign made an independent copy, so reloading r leaves copy on the good status.
			Assert.False(copy.EqualsTo(r));
			v = new TElX509CertificateValidator();
			v.AddKnownOCSPResponses(r);
			Assert.Equal(TSBCertificateValidity.cvInvalid, Validate(v, out reason));
		}
	}

	public class PkiTimestampTests
	{
		/// <summary>
		/// PKIStatus values: 0 is granted and 2 is rejection.
		/// </summary>
		const int Granted = 0, Rejection = 2;
		static readonly AsymmetricCipherKeyPair TsaKey = PkiFixture.RsaPair();
		static readonly BcCert Tsa = PkiFixture.Make("CN=TSA", TsaKey.Public, "CN=Test CA,O=Pki Tests", PkiFixture.CaKey.Private, 5, false, KeyPurposeID.id_kp_timeStamping);

		/// <summary>A client whose transport is a BouncyCastle time-stamp authority.</summary>
		class LocalTSPClient : TElCustomTSPClient
		{
			public int Status = Granted;
			public byte[] OtherImprint;

			public LocalTSPClient() : base(null)
			{
			}

			protected override int MessageExchange(byte[] Request, out byte[] Reply)
			{
				var req = new TimeStampRequest(Request);
				if (OtherImprint != null)
					req = new TimeStampRequestGenerator { }.Generate(req.MessageImprintAlgOid, OtherImprint, req.Nonce);
				var gen = new TimeStampTokenGenerator(TsaKey.Private, Tsa, "1.3.14.3.2.26", "1.2.3.4");
				gen.SetCertificates(CollectionUtilities.CreateStore(new[] { Tsa }));
				var rg = new TimeStampResponseGenerator(gen, TspAlgorithms.Allowed);
				Reply = (Status == Granted
					? rg.Generate(req, BigInteger.ValueOf(99), DateTime.UtcNow)
					: new TimeStampResponse(new TimeStampResp(new Org.BouncyCastle.Asn1.Cmp.PkiStatusInfo(Rejection), null))).GetEncoded();
				return 0;
			}
		}

		[Fact]
		public void TimestampRequestReplyAndTokenInfo()
		{
			byte[] hash = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("signature value"));
			var client = new LocalTSPClient { HashAlgorithm = C.SB_ALGORITHM_DGST_SHA256 };
			int status, fail;
			byte[] token;
			Assert.Equal(0, client.Timestamp(hash, out status, out fail, out token));
			Assert.Equal(Granted, status);

			var info = new TElClientTSPInfo();
			Assert.Equal(0, info.ParseCMS(token));
			Assert.Equal(0, info.LastValidationResult);
			Assert.InRange(info.Time, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1));
			Assert.Equal(1, info.Certificates.Count);
			Assert.Equal(Tsa.GetEncoded(), info.GetSignerCertificate().CertificateBinary);
			var mi = MessageImprint.GetInstance(Asn1Object.FromByteArray(info.MessageImprint));
			Assert.Equal(hash, mi.GetHashedMessage());
			// The imprint must carry the SHA-256 OID set through HashAlgorithm.
			Assert.Equal("2.16.840.1.101.3.4.2.1", mi.HashAlgorithm.Algorithm.Id);
			Assert.NotEqual(0, info.ParseCMS(new byte[] { 48, 0 }));

			client.OtherImprint = new byte[32];
			Assert.Equal(TElCustomTSPClient.SB_TSP_ERROR_WRONG_TOKEN, client.Timestamp(hash, out status, out fail, out token));
			client.OtherImprint = null;
			client.Status = Rejection;
			Assert.Equal(TElCustomTSPClient.SB_TSP_ERROR_REJECTED, client.Timestamp(hash, out status, out fail, out token));
			Assert.Equal(Rejection, status);
		}
	}
}
