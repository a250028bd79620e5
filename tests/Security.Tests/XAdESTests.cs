using System;
using System.Text;
using SBXMLAdES;
using SBXMLAdESIntf;
using SBXMLCore;
using SBXMLSig;
using Xunit;
using F = Security.Tests.XAdESFixture;
using G = SBXMLAdES.__Global;

namespace Security.Tests
{
	public class XAdESTests
	{
		static readonly DateTime Time = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

		static F.Signer Signer(short Version, short Form, F.Client Tsp = null)
		{
			F.Signer s = new F.Signer();
			s.XAdESVersion = Version;
			s.SigningCertificates = F.Store(PkiFixture.Leaf);
			s.SigningTime = Time;
			s.CertificateValidator = F.Validator(false);
			s.TSPClient = Tsp;
			s.Generate(Form);
			return s;
		}

		/// <summary>Generates, writes the document, adds the unsigned properties and reloads the saved text.</summary>
		static TElXAdESVerifier Sign(F.Signer S, out byte[] Xml)
		{
			TElXMLDOMDocument doc = F.Document(S);
			TElXAdESVerifier x;
			Assert.Equal(0, S.AddUnsigned(F.Load(doc, out x)));
			Xml = F.Save(doc);
			return Reload(Xml);
		}

		static TElXAdESVerifier Reload(byte[] Xml)
		{
			TElXAdESVerifier x;
			F.Load(F.Parse(Xml), out x);
			return x;
		}

		static TSBXAdESValidity Validate(TElXAdESVerifier X, out int Reasons, bool Revoked = false)
		{
			Reasons = 0;
			X.CertificateValidator = F.Validator(Revoked);
			return X.Validate(PkiFixture.El(PkiFixture.Leaf), ref Reasons);
		}

		[Fact]
		public void EpesPropertiesRoundTrip()
		{
			F.Signer s = new F.Signer();
			s.XAdESVersion = G.XAdES_v1_3_2;
			s.SigningCertificates = F.Store(PkiFixture.Leaf);
			s.SigningTime = Time;
			s.PolicyId.SigPolicyId.Identifier = "urn:oid:1.2.3.4.5";
			s.PolicyId.SigPolicyId.Description = "test policy";
			s.PolicyId.SigPolicyHash.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";
			s.PolicyId.SigPolicyHash.DigestValue = new byte[20];
			s.SignerRole.ClaimedRoles.AddText(G.XAdES_v1_3_2, new TElXMLDOMDocument(), "clerk");
			s.ProductionPlace.City = "Gdansk";
			s.ProductionPlace.CountryName = "PL";
			s.Included = 3;
			s.Generate(G.XAdES_EPES);
			TElXMLSignedDataObjectProperties dp = s.QualifyingProperties.SignedProperties.SignedDataObjectProperties;
			TElXMLCommitmentTypeIndication ct = new TElXMLCommitmentTypeIndication(G.XAdES_v1_3_2);
			ct.CommitmentTypeId.Identifier = "http://uri.etsi.org/01903/v1.2.2#ProofOfOrigin";
			ct.AllSignedDataObjects = true;
			dp.CommitmentTypeIndications.Add(ct);
			TElXMLDataObjectFormat df = new TElXMLDataObjectFormat(G.XAdES_v1_3_2);
			df.ObjectReference = "#r1";
			df.MimeType = "text/xml";
			dp.DataObjectFormats.Add(df);

			TElXMLDOMDocument doc = F.Document(s);
			byte[] xml = F.Save(doc);
			TElXAdESVerifier x = Reload(xml);
			Assert.Equal(G.XAdES_EPES, x.XAdESForm);
			Assert.Equal(Time, x.SigningTime);
			Assert.Equal("urn:oid:1.2.3.4.5", x.PolicyId.SigPolicyId.Identifier);
			Assert.Equal(new byte[20], x.PolicyId.SigPolicyHash.DigestValue);
			Assert.Equal(3, x.Included);
			Assert.Equal("Gdansk", x.ProductionPlace.City);
			Assert.Equal("clerk", ((TElXMLDOMElement)x.SignerRole.ClaimedRoles[0].Value).TextContent);
			TElXMLSignedDataObjectProperties lp = x.QualifyingProperties.SignedProperties.SignedDataObjectProperties;
			Assert.True(lp.CommitmentTypeIndications[0].AllSignedDataObjects);
			Assert.Equal("text/xml", lp.DataObjectFormats[0].MimeType);
			Assert.Equal(new byte[] { 0x12, 0x34 }, x.GetCertID(0).IssuerSerial.SerialNumber);
			SavesBack(x, xml);
		}

		[Theory]
		[InlineData(G.XAdES_v1_3_2, G.XAdES_BES)]
		[InlineData(G.XAdES_v1_1_1, G.XAdES_T)]
		[InlineData(G.XAdES_v1_2_2, G.XAdES_T)]
		[InlineData(G.XAdES_v1_1_1, G.XAdES_A)]
		[InlineData(G.XAdES_v1_2_2, G.XAdES_A)]
		[InlineData(G.XAdES_v1_3_2, G.XAdES_T)]
		[InlineData(G.XAdES_v1_3_2, G.XAdES_C)]
		[InlineData(G.XAdES_v1_3_2, G.XAdES_X)]
		[InlineData(G.XAdES_v1_3_2, G.XAdES_X_L)]
		[InlineData(G.XAdES_v1_3_2, G.XAdES_A)]
		[InlineData(G.XAdES_v1_4_1, G.XAdES_A)]
		public void FormsValidate(short Version, short Form)
		{
			byte[] xml;
			TElXAdESVerifier x = Sign(Signer(Version, Form, Form >= G.XAdES_T ? new F.Client() : null), out xml);
			Assert.Equal(Form, x.XAdESForm);
			Assert.Equal(Form >= G.XAdES_T ? 1 : 0, x.SignatureTimestampCount);
			Assert.Equal(Form >= G.XAdES_X ? 1 : 0, x.SigAndRefsTimestampCount);
			Assert.Equal(Form == G.XAdES_A ? 1 : 0, x.ArchiveTimestampCount);
			SBXMLAdES.TElXMLUnsignedSignatureProperties u = x.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;
			Assert.Equal(Form >= G.XAdES_C, !u.CompleteRevocationRefs.IsEmpty());
			Assert.Equal(Form >= G.XAdES_X_L, !u.RevocationValues.IsEmpty());
			// (saving writes SigAndRefsTimeStamp before RefsOnlyTimeStamp, the generator the other way)
			if (Form < G.XAdES_X)
				SavesBack(x, xml);
			int reasons;
			Assert.Equal(TSBXAdESValidity.xsvValid, Validate(x, out reasons));
			Assert.Equal(0, reasons);
		}

		/// <summary>The loaded properties, saved again in place of the read ones, give the same document.</summary>
		static void SavesBack(TElXAdESVerifier X, byte[] Xml)
		{
			TElXMLDOMDocument again = F.Parse(Xml);
			TElXMLDOMElement obj = (TElXMLDOMElement)again.DocumentElement.FirstChild.LastChild;
			obj.ReplaceChild(X.QualifyingProperties.SaveToXML(again), obj.FirstChild);
			Assert.Equal(Encoding.UTF8.GetString(Xml), Encoding.UTF8.GetString(F.Save(again)));
		}

		static byte[] Edit(byte[] Xml, string From, string To)
		{
			string s = Encoding.UTF8.GetString(Xml);
			Assert.Contains(From, s);
			return Encoding.UTF8.GetBytes(s.Replace(From, To));
		}

		static string Between(byte[] Xml, string Open, string Close)
		{
			string s = Encoding.UTF8.GetString(Xml);
			int i = s.IndexOf(Open) + Open.Length;
			return s.Substring(i, s.IndexOf(Close, i) - i);
		}

		[Fact]
		public void SigningCertificateReference()
		{
			byte[] xml;
			Sign(Signer(G.XAdES_v1_3_2, G.XAdES_BES), out xml);
			foreach (bool other in new[] { false, true })
			{
				TElXAdESVerifier x = new TElXAdESVerifier(null);
				x.CertStorage = other ? F.Store(F.TsaCert) : F.Store(F.TsaCert, PkiFixture.Leaf);
				TElXMLVerifier v = new TElXMLVerifier(null);
				v.XAdESProcessor = x;
				v.Load(F.Parse(xml).DocumentElement);
				Assert.Equal(other ? 0 : 1, x.SigningCertificates.Count);
				x.CertificateValidator = F.Validator(false);
				int reasons = 0;
				Assert.Equal(other ? TSBXAdESValidity.xsvInvalid : TSBXAdESValidity.xsvValid, x.Validate(ref reasons));
				Assert.Equal(other ? 4 : 0, reasons);
			}
			// without CertStorage the certificate in KeyInfo is found through the reference
			TElXAdESVerifier k = Reload(F.Save(F.Document(Signer(G.XAdES_v1_3_2, G.XAdES_BES), PkiFixture.Leaf)));
			k.CertificateValidator = F.Validator(false);
			int r = 0;
			Assert.Equal(TSBXAdESValidity.xsvValid, k.Validate(ref r));
			Assert.Equal(PkiFixture.Leaf.GetEncoded(), k.GetSignerCertificate().CertificateBinary);
			// a changed certificate digest no longer names the certificate
			string digest = Between(xml, "<CertDigest>", "</CertDigest>");
			TElXAdESVerifier y = new TElXAdESVerifier(null);
			y.CertStorage = F.Store(PkiFixture.Leaf);
			TElXMLVerifier w = new TElXMLVerifier(null);
			w.XAdESProcessor = y;
			w.Load(F.Parse(Edit(xml, digest, digest.Replace("<ds:DigestValue>", "<ds:DigestValue>AAAA"))).DocumentElement);
			Assert.Equal(0, y.SigningCertificates.Count);
		}

		[Fact]
		public void ChangedOrBrokenTimestamp()
		{
			byte[] xml;
			Sign(Signer(G.XAdES_v1_3_2, G.XAdES_T, new F.Client()), out xml);
			int reasons;
			// the signature time stamp covers the signature value
			TElXAdESVerifier x = Reload(Edit(xml, "c2lnbmF0dXJl", "b3RoZXIgdmFsdWU="));
			Assert.Equal(TSBXAdESValidity.xsvInvalid, Validate(x, out reasons));
			Assert.Equal(1048576, reasons);
			// time stamps made after the validation moment are not looked at
			x = Reload(Edit(xml, "c2lnbmF0dXJl", "b3RoZXIgdmFsdWU="));
			x.ValidationMoment = x.get_SignatureTimestamps(0).Time.AddSeconds(-1);
			Assert.Equal(TSBXAdESValidity.xsvValid, Validate(x, out reasons));
			// the archive time stamp covers the signed data
			Sign(Signer(G.XAdES_v1_4_1, G.XAdES_A, new F.Client()), out xml);
			Assert.Equal(TSBXAdESValidity.xsvInvalid, Validate(Reload(Edit(xml, "payload", "changed")), out reasons));
			Assert.Equal(67108864, reasons);
			Sign(Signer(G.XAdES_v1_3_2, G.XAdES_T, new F.Client()), out xml);
			// a token whose signature no longer holds
			string token = Between(xml, "DER\">", "</");
			byte[] der = Convert.FromBase64String(token);
			der[der.Length - 10] ^= 1;
			x = Reload(Edit(xml, token, Convert.ToBase64String(der)));
			Assert.Equal(1, x.SignatureTimestampCount);
			Assert.NotEqual(0, x.get_SignatureTimestamps(0).LastValidationResult);
			Assert.Equal(TSBXAdESValidity.xsvInvalid, Validate(x, out reasons));
			Assert.Equal(1048576, reasons);
		}

		[Fact]
		public void MissingTimestamp()
		{
			F.Client tsp = new F.Client();
			tsp.Unreachable = true;
			F.Signer s = Signer(G.XAdES_v1_3_2, G.XAdES_T, tsp);
			TElXAdESVerifier x;
			Assert.Equal(SBTSPClient.TElCustomTSPClient.SB_TSP_ERROR_TRANSPORT, s.AddUnsigned(F.Load(F.Document(s), out x)));
			tsp.Unreachable = false;
			tsp.Tsa.Reject = true;
			s = Signer(G.XAdES_v1_3_2, G.XAdES_T, tsp);
			Assert.Equal(SBTSPClient.TElCustomTSPClient.SB_TSP_ERROR_REJECTED, s.AddUnsigned(F.Load(F.Document(s), out x)));
			s = Signer(G.XAdES_v1_3_2, G.XAdES_T, tsp);
			s.IgnoreTimestampFailure = true;
			byte[] xml;
			x = Sign(s, out xml);
			Assert.Equal(0, x.SignatureTimestampCount);
		}

		[Fact]
		public void RevokedCertificate()
		{
			byte[] xml;
			TElXAdESVerifier x = Sign(Signer(G.XAdES_v1_3_2, G.XAdES_BES), out xml);
			int reasons;
			Assert.Equal(TSBXAdESValidity.xsvInvalid, Validate(x, out reasons, true));
			Assert.Equal(32, reasons);
			// the signer will not collect the references of a revoked chain
			F.Signer s = Signer(G.XAdES_v1_3_2, G.XAdES_C, new F.Client());
			s.CertificateValidator = F.Validator(true);
			Assert.Throws<SBXMLDefs.EElXMLAdESError>(() => s.AddUnsigned(F.Load(F.Document(s), out x)));
		}

		/// <summary>Validation with only the CA trusted: the revocation values of X-L complete the chains they cover.</summary>
		[Theory]
		[InlineData(G.XAdES_T, false, 16 | 2097152)]
		[InlineData(G.XAdES_X_L, false, 0)]
		[InlineData(G.XAdES_X_L, true, 2097152 | 8388608 | 33554432)]
		public void EmbeddedValuesCompleteTheChains(short Form, bool Ocsp, int Reasons)
		{
			byte[] xml;
			F.Signer s = Signer(G.XAdES_v1_3_2, Form, new F.Client());
			s.CertificateValidator = F.Validator(false, Ocsp);
			TElXAdESVerifier x = Sign(s, out xml);
			SBXMLAdES.TElXMLRevocationValues rv = x.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.RevocationValues;
			Assert.Equal(Form == G.XAdES_X_L && !Ocsp ? 1 : 0, rv.CRLValues.Count);
			Assert.Equal(Form == G.XAdES_X_L && Ocsp ? 1 : 0, rv.OCSPValues.Count);
			SBCertValidator.TElX509CertificateValidator v = new SBCertValidator.TElX509CertificateValidator();
			v.AddTrustedCertificates(F.Store(PkiFixture.Ca));
			x.CertificateValidator = v;
			int reasons = 0;
			// the CA's CRL covers the TSA too, the OCSP answer only the signer
			Assert.Equal(Reasons == 0 ? TSBXAdESValidity.xsvValid : TSBXAdESValidity.xsvIncomplete, x.Validate(PkiFixture.El(PkiFixture.Leaf), ref reasons));
			Assert.Equal(Reasons, reasons);
		}

		[Fact]
		public void CounterSignatureStopsAtLicence()
		{
			F.Signer s = Signer(G.XAdES_v1_3_2, G.XAdES_BES);
			TElXMLDOMDocument doc = F.Document(s);
			TElXAdESVerifier x;
			F.Load(doc, out x);
			Assert.Throws<SBUtils.EElLicenseError>(() => x.AddCounterSignature(new TElXMLSigner(null)));
			Assert.Equal(0, x.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties.CounterSignatures.Count);
			Assert.DoesNotContain("CounterSignature", Encoding.UTF8.GetString(F.Save(doc)));
		}

		[Theory]
		[InlineData(G.XAdES_v1_1_1)]
		[InlineData(G.XAdES_v1_2_2)]
		[InlineData(G.XAdES_v1_3_2)]
		public void AllDataObjectsTimestamp(short Version)
		{
			F.Signer s = new F.Signer();
			s.XAdESVersion = Version;
			s.SigningCertificates = F.Store(PkiFixture.Leaf);
			s.AddAllDataObjectsTimestamp(new F.Client());
			s.Generate(Version == G.XAdES_v1_1_1 ? G.XAdES : G.XAdES_BES);
			TElXMLDOMDocument doc = F.Document(s);
			TElXAdESVerifier x;
			Assert.Equal(0, s.StampData(F.Load(doc, out x)));
			Assert.Throws<SBXMLDefs.EElXMLAdESError>(() => s.AddAllDataObjectsTimestamp(new F.Client()));
			byte[] xml = F.Save(doc);
			x = Reload(xml);
			Assert.Equal(1, x.AllDataObjectsTimestampCount);
			int reasons;
			Assert.Equal(TSBXAdESValidity.xsvValid, Validate(x, out reasons));
			Assert.Equal(TSBXAdESValidity.xsvInvalid, Validate(Reload(Edit(xml, "payload", "changed")), out reasons));
			Assert.Equal(262144, reasons);
		}

		[Fact]
		public void VerifierAddsTimestamps()
		{
			byte[] xml;
			Sign(Signer(G.XAdES_v1_3_2, G.XAdES_BES), out xml);
			TElXMLDOMDocument doc = F.Parse(xml);
			TElXAdESVerifier x;
			F.Load(doc, out x);
			x.CertificateValidator = F.Validator(false);
			F.Client sha256 = new F.Client();
			sha256.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			Assert.Equal(0, x.AddSignatureTimestamp(sha256));
			Assert.Equal(1, x.SignatureTimestampCount);
			Assert.Equal(TSBXAdESValidity.xsvValid, x.AddTimestampValidationData());
			Assert.Equal(0, x.AddArchiveTimestampV141(new F.Client(), null));
			x = Reload(F.Save(doc));
			Assert.Equal(G.XAdES_v1_4_1, x.XAdESVersion);
			Assert.Equal(1, x.ArchiveTimestampCount);
			Assert.Equal(1, x.TimeStampValidationDataList.Count);
			int reasons;
			Assert.Equal(TSBXAdESValidity.xsvValid, Validate(x, out reasons));
			Assert.InRange(x.CertifiedSigningTime, DateTime.UtcNow.AddMinutes(-5), x.LastArchivalTime);
			// saved again, the properties keep both
			var usp = x.QualifyingProperties.UnsignedProperties.UnsignedSignatureProperties;
			var back = new SBXMLAdES.TElXMLUnsignedSignatureProperties(usp.XAdESVersion);
			back.LoadFromXML(usp.SaveToXML(new TElXMLDOMDocument(), null));
			Assert.Equal(new[] { 1, 1 }, new[] { back.ArchiveTimestampsV141.Count, back.TimeStampValidationDataList.Count });
		}
	}
}
