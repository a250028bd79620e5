// Stand-in for a time-stamp authority (RFC 3161), which can't be reached from here: it answers a DER
// TimeStampReq with a DER TimeStampResp that holds a real token (BouncyCastle's
// TimeStampResponseGenerator), signed with a key and certificate the tests make. Compiled only into
// the tests.
using System;
using Org.BouncyCastle.Asn1.Cmp;
using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using BcCert = Org.BouncyCastle.X509.X509Certificate;

namespace Security.Tests
{
	public sealed class TimestampAuthority
	{
		readonly AsymmetricKeyParameter FKey;
		readonly BcCert FCert;
		long FSerial;

		public TimestampAuthority(AsymmetricKeyParameter Key, BcCert Cert)
		{
			FKey = Key;
			FCert = Cert;
		}

		/// <summary>When set, requests are refused (PKIStatus rejection).</summary>
		public bool Reject;

		public byte[] Answer(byte[] Request)
		{
			TimeStampRequest req = new TimeStampRequest(Request);
			if (Reject)
				return new TimeStampResp(new PkiStatusInfo(2), null).GetEncoded();
			TimeStampTokenGenerator gen = new TimeStampTokenGenerator(FKey, FCert, "1.3.14.3.2.26", "1.2.3.4.1");
			gen.SetCertificates(CollectionUtilities.CreateStore(new[] { FCert }));
			TimeStampResponseGenerator rg = new TimeStampResponseGenerator(gen, TspAlgorithms.Allowed);
			return rg.Generate(req, BigInteger.ValueOf(++FSerial), DateTime.UtcNow).GetEncoded();
		}
	}
}
