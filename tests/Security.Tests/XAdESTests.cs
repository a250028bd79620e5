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

		static F.Signer Signer(short Version, short Form)
		{
			F.Signer s = new F.Signer();
			s.XAdESVersion = Version;
			s.SigningCertificates = F.Store(PkiFixture.Leaf);
			s.SigningTime = Time;
			s.CertificateValidator = F.Validator(false);
			s.Generate(Form);
			return s;
		}

		[Fact]
		public void BesRoundTrip()
		{
			F.Signer s = Signer(G.XAdES_v1_3_2, G.XAdES_BES);
			TElXMLDOMDocument doc = F.Parse(F.Save(F.Document(s)));
			TElXAdESVerifier x;
			F.Load(doc, out x);
			Assert.Equal(Time, x.SigningTime);
			Assert.Equal(1, x.CertIDCount);
			int reasons = 0;
			x.CertificateValidator = F.Validator(false);
			Assert.Equal(TSBXAdESValidity.xsvValid, x.Validate(PkiFixture.El(PkiFixture.Leaf), ref reasons));
		}

		[Fact]
		public void TimestampForm()
		{
			F.Signer s = Signer(G.XAdES_v1_3_2, G.XAdES_T);
			s.TSPClient = new F.Client();
			TElXMLDOMDocument doc = F.Document(s);
			TElXAdESVerifier x;
			Assert.Equal(0, s.AddUnsigned(F.Load(doc, out x)));
			F.Load(F.Parse(F.Save(doc)), out x);
			Assert.Equal(1, x.SignatureTimestampCount);
			int reasons = 0;
			x.CertificateValidator = F.Validator(false);
			Assert.Equal(TSBXAdESValidity.xsvValid, x.Validate(PkiFixture.El(PkiFixture.Leaf), ref reasons));
		}
	}
}
