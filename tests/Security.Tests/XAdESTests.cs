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
			Assert.Equal(0, x.GetCertID(0).IssuerSerial.SerialNumber.Length == 0 ? 1 : 0);
			TElXMLDOMDocument again = F.Parse(xml);
			TElXMLDOMElement obj = (TElXMLDOMElement)again.DocumentElement.FirstChild.LastChild;
			obj.ReplaceChild(x.QualifyingProperties.SaveToXML(again), obj.FirstChild);
			Assert.Equal(Encoding.UTF8.GetString(xml), Encoding.UTF8.GetString(F.Save(again)));
		}

		[Theory]
		[InlineData(G.XAdES_v1_3_2, G.XAdES_BES)]
		[InlineData(G.XAdES_v1_1_1, G.XAdES_T)]
		[InlineData(G.XAdES_v1_2_2, G.XAdES_T)]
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
			int reasons;
			Assert.Equal(TSBXAdESValidity.xsvValid, Validate(x, out reasons));
			Assert.Equal(0, reasons);
		}
	}
}
