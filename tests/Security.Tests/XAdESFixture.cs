using System.IO;
using System.Text;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Ocsp;
using SBCertValidator;
using SBCRLStorage;
using SBCustomCertStorage;
using SBOCSPClient;
using SBTSPClient;
using SBXMLAdESIntf;
using SBXMLCore;
using SBXMLSig;
using BcCert = Org.BouncyCastle.X509.X509Certificate;

namespace Security.Tests
{
	/// <summary>The time-stamp authority, clients and signature documents the XAdES tests share (certificates from PkiFixture).</summary>
	static class XAdESFixture
	{
		public static readonly AsymmetricCipherKeyPair TsaKey = PkiFixture.RsaPair();
		public static readonly BcCert TsaCert = PkiFixture.Make("CN=XAdES TSA", TsaKey.Public, "CN=Test CA,O=Pki Tests", PkiFixture.CaKey.Private, 0x55, false, KeyPurposeID.id_kp_timeStamping);

		/// <summary>A TSP client whose transport is the stand-in authority.</summary>
		public class Client : TElCustomTSPClient
		{
			public readonly TimestampAuthority Tsa = new TimestampAuthority(TsaKey.Private, TsaCert);
			public bool Unreachable;

			public Client() : base(null)
			{
			}

			protected override int MessageExchange(byte[] Request, out byte[] Reply)
			{
				Reply = Unreachable ? null : Tsa.Answer(Request);
				return Unreachable ? 1 : 0;
			}
		}

		/// <summary>Reaches the signer's step that the licensed TElXMLSigner calls after the signature value.</summary>
		public class Signer : TElXAdESSigner
		{
			public Signer() : base(null)
			{
			}

			public int AddUnsigned(TElXMLVerifier V)
			{
				TElXMLSignature s = V.Signature;
				return AddUnsignedObjects(s.SignedInfo.XMLElement, s.SignatureValue.XMLElement, s.KeyInfo, V.References, s.Objects, null);
			}

			/// <summary>The data-object time stamps, which TElXMLSigner takes before the signature value.</summary>
			public int StampData(TElXMLVerifier V)
			{
				return TimestampDataObjects(V.References, null);
			}
		}

		public static TElMemoryCertStorage Store(params BcCert[] Certs)
		{
			TElMemoryCertStorage st = new TElMemoryCertStorage(null);
			foreach (BcCert c in Certs)
				st.Add(PkiFixture.El(c), false);
			return st;
		}

		/// <summary>Trusts the test CA and knows a CRL (revoking the signer when asked) and, unless told not to, an OCSP answer for the signer.</summary>
		public static TElX509CertificateValidator Validator(bool Revoked, bool Ocsp = true)
		{
			TElX509CertificateValidator v = new TElX509CertificateValidator();
			v.AddTrustedCertificates(Store(PkiFixture.Ca));
			TElMemoryCRLStorage crls = new TElMemoryCRLStorage();
			crls.Add(Revoked ? PkiFixture.Crl(PkiFixture.Leaf.SerialNumber) : PkiFixture.Crl());
			v.AddKnownCRLs(crls);
			if (!Ocsp)
				return v;
			byte[] ocsp = PkiFixture.Ocsp(Revoked ? new RevokedStatus(PkiFixture.Now.AddHours(-2), CrlReason.KeyCompromise) : CertificateStatus.Good);
			TElOCSPResponse r = new TElOCSPResponse();
			r.Load(ocsp, 0, ocsp.Length);
			v.AddKnownOCSPResponses(r);
			return v;
		}

		const string Skeleton = "<root><ds:Signature xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" Id=\"S\">" +
			"<ds:SignedInfo><ds:CanonicalizationMethod Algorithm=\"http://www.w3.org/2001/10/xml-exc-c14n#\"/>" +
			"<ds:SignatureMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#rsa-sha1\"/>" +
			"<ds:Reference URI=\"#d\" Id=\"r1\"><ds:DigestMethod Algorithm=\"http://www.w3.org/2000/09/xmldsig#sha1\"/>" +
			"<ds:DigestValue>AAAA</ds:DigestValue></ds:Reference></ds:SignedInfo>" +
			"<ds:SignatureValue Id=\"SV\">c2lnbmF0dXJl</ds:SignatureValue><ds:Object Id=\"d\">payload</ds:Object><ds:Object/></ds:Signature></root>";

		/// <summary>An enveloping signature document holding the signer's generated QualifyingProperties in its Object.</summary>
		public static TElXMLDOMDocument Document(TElXAdESSigner S, BcCert KeyInfo = null)
		{
			string xml = KeyInfo == null ? Skeleton : Skeleton.Replace("</ds:SignatureValue>", "</ds:SignatureValue><ds:KeyInfo><ds:X509Data><ds:X509Certificate>" +
				System.Convert.ToBase64String(KeyInfo.GetEncoded()) + "</ds:X509Certificate></ds:X509Data></ds:KeyInfo>");
			TElXMLDOMDocument doc = Parse(Encoding.UTF8.GetBytes(xml));
			S.QualifyingProperties.Target = "#S";
			TElXMLDOMElement obj = (TElXMLDOMElement)doc.DocumentElement.FirstChild.LastChild;
			obj.AppendChild(S.QualifyingProperties.SaveToXML(doc));
			return doc;
		}

		public static TElXMLDOMDocument Parse(byte[] Xml)
		{
			TElXMLDOMDocument doc = new TElXMLDOMDocument();
			doc.LoadFromStream(new MemoryStream(Xml));
			return doc;
		}

		public static byte[] Save(TElXMLDOMDocument Doc)
		{
			MemoryStream m = new MemoryStream();
			Doc.SaveToStream(m, 0, "");
			return m.ToArray();
		}

		/// <summary>Loads the signature of a document through TElXMLVerifier with a XAdES verifier attached.</summary>
		public static TElXMLVerifier Load(TElXMLDOMDocument Doc, out TElXAdESVerifier X)
		{
			X = new TElXAdESVerifier(null);
			TElXMLVerifier v = new TElXMLVerifier(null);
			v.XAdESProcessor = X;
			v.Load(Doc.DocumentElement);
			return v;
		}
	}
}
