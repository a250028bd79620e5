using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using Org.BouncyCastle.Security;
using SBHashFunction;
using SBPublicKeyCrypto;
using SBUtils;
using SBXMLCore;
using SBXMLSec;
using SBXMLSig;
using SBXMLTransform;
using Xunit;

namespace Security.Tests
{
	public class XmlSigTests
	{
		const string Dsig = "http://www.w3.org/2000/09/xmldsig#";
		const string Body = "<doc xmlns=\"urn:d\" xmlns:p=\"urn:p\" xmlns:u=\"urn:unused\" b='2' a=\"1\">\n" +
			"  <!-- note --><p:item Id=\"i1\" z='&lt;&amp;' xml:lang=\"en\">Hello &amp; \u0436 <e/></p:item>\n" +
			"  <data Id=\"b64\">SGVsbG8gd29ybGQ=</data><secret>x</secret>\n</doc>";
		// .NET drops a CR character in same-document references (it reparses the text), so only C14N sees one
		const string CrBody = "<r a=\"&#13;\">x&#13;\n<![CDATA[<&>]]>&#9;</r>";

		static readonly RSACryptoServiceProvider Rsa = new RSACryptoServiceProvider(1024);
		static readonly DSACryptoServiceProvider Dsa = new DSACryptoServiceProvider(1024);

		/// <summary>Exposes the steps that the licence-checked calls hand on to.</summary>
		class Verifier : TElXMLVerifier
		{
			public Verifier() : base(null) { }
			public bool Rsa(byte[] B, byte[] Sig, TElRSAKeyMaterial K, short M) { return VerifyRSA(B, Sig, K, M) == TSBPublicKeyVerificationResult.pkvrSuccess; }
			public byte[] SignedInfoC14N { get { return FSignedInfo; } }

			// ValidateSignature after its licence check
			public bool SignatureValid(TElHMACKeyMaterial Key = null)
			{
				byte[] v = Signature.SignatureValue.Value;
				if (FSignatureMethodType == 1)
					return SBUtils.__Global.CompareMem(v, CalculateHMAC(FSignedInfo, Key, FMACMethod));
				UpdateKeyMaterial(false);
				return (FSignatureMethod == 0 ? VerifyDSA(FSignedInfo, v, FKeyMaterial as TElDSAKeyMaterial)
					: VerifyRSA(FSignedInfo, v, FKeyMaterial as TElRSAKeyMaterial, FSignatureMethod)) == TSBPublicKeyVerificationResult.pkvrSuccess;
			}

			// ValidateReference after its licence check
			public bool ReferenceValid(TElXMLReference R)
			{
				if (!R.IsURIResolved())
				{
					if (string.IsNullOrEmpty(R.URI) && R.HasURI)
						R.URINode = Signature.XMLElement.OwnerDocument.DocumentElement;
					else
						R.URINode = SBXMLUtils.__Global.FindElementById(Signature.XMLElement.OwnerDocument.DocumentElement, SBXMLUtils.__Global.ExtractIdFromLocalURI(R.URI));
				}
				byte[] old = R.DigestValue;
				R.UpdateDigestValue();
				bool ok = SBUtils.__Global.CompareMem(old, R.DigestValue);
				R.DigestValue = old;
				return ok;
			}

			public bool ReferencesValid()
			{
				for (int i = 0; i < References.Count; i++)
					if (!ReferenceValid(References[i]))
						return false;
				return true;
			}
		}

		/// <summary>GenerateSignature and Save after the licence check.</summary>
		class Signer : TElXMLSigner
		{
			public Signer() : base(null) { }
			public byte[] Mac(byte[] B, TElHMACKeyMaterial K, short M) { return CalculateHMAC(B, K, M); }
			public byte[] Rsa(byte[] B, TElRSAKeyMaterial K, short M) { return SignRSA(B, K, M); }

			public TElXMLDOMNode SignInto(TElXMLDOMNode Node, string Algorithm)
			{
				Signature.SignedInfo.CanonicalizationMethod = SBXMLUtils.__Global.CanonicalizationMethodToURI(FCanonicalizationMethod);
				Signature.SignedInfo.SignatureMethod.Algorithm = Algorithm;
				Signature.SignedInfo.References = FReferences;
				if (FSignatureMethodType == 0)
					UpdateKeyMaterial(true);
				CanSign();
				if (IncludeKey && KeyData != null)
					Signature.KeyInfo.SetKeyData(KeyData);
				Signature.KeyInfo.KeyName = FKeyName;
				InternalSaveSignature(ref Node, null);
				FSignedInfo = SBUtils.__Global.StrToUTF8(FSignature.SignedInfo.XMLElement.GetOuterXMLCanonical(FCanonicalizationMethod));
				CalculateSignatureValue(FSignedInfo);
				ReplaceSignatureValue(null);
				return Node;
			}
		}

		static TElXMLDOMDocument Lib(string Xml)
		{
			var d = new TElXMLDOMDocument();
			d.LoadFromStream(new MemoryStream(Encoding.UTF8.GetBytes(Xml)));
			return d;
		}

		static string Text(TElXMLDOMDocument D)
		{
			var ms = new MemoryStream();
			D.SaveToStream(ms, 0, "");
			return Encoding.UTF8.GetString(ms.ToArray()).TrimStart('\uFEFF');
		}

		static XmlDocument Net(string Xml)
		{
			var d = new XmlDocument { PreserveWhitespace = true };
			d.Load(XmlReader.Create(new StringReader(Xml)));
			return d;
		}

		static string Out(XmlDocument D)
		{
			var sb = new StringBuilder();
			using (var w = XmlWriter.Create(sb, new XmlWriterSettings { NewLineHandling = NewLineHandling.Entitize, OmitXmlDeclaration = true }))
				D.Save(w);
			return sb.ToString();
		}

		static byte[] NetOutput(Transform T, object Input)
		{
			T.LoadInput(Input);
			return ((Stream)T.GetOutput(typeof(Stream))).ReadAll();
		}

		static byte[] LibOutput(TElXMLTransform T, TElXMLDOMNode Node)
		{
			var chain = new TElXMLTransformChain("");
			chain.Add(T);
			return chain.TransformData(Node);
		}

		static TElRSAKeyMaterial RsaKey(bool Secret)
		{
			var km = new TElRSAKeyMaterial();
			if (Secret)
			{
				byte[] p8 = PkiFixture.Pkcs8(DotNetUtilities.GetRsaKeyPair(Rsa.ExportParameters(true)).Private);
				km.LoadSecret(p8, 0, p8.Length);
			}
			else
			{
				byte[] spki = Spki(Rsa);
				km.LoadPublic(spki, 0, spki.Length);
			}
			return km;
		}

		static byte[] Spki(RSA R)
		{
			return Org.BouncyCastle.X509.SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(DotNetUtilities.GetRsaPublicKey(R)).GetDerEncoded();
		}

		static TElDSAKeyMaterial DsaKey()
		{
			var km = new TElDSAKeyMaterial();
			byte[] p8 = PkiFixture.Pkcs8(DotNetUtilities.GetDsaKeyPair(Dsa.ExportParameters(true)).Private);
			km.LoadSecret(p8, 0, p8.Length);
			return km;
		}

		/// <summary>.NET signs Body (enveloped, whole document) with the given extra references.</summary>
		static string NetSigned(AsymmetricAlgorithm Key, string SigMethod, Action<SignedXml> Refs, KeyInfoClause Clause = null)
		{
			XmlDocument d = Net(Body);
			var sx = new SignedXml(d) { SigningKey = Key };
			sx.SignedInfo.SignatureMethod = SigMethod;
			Refs(sx);
			sx.KeyInfo = new KeyInfo();
			sx.KeyInfo.AddClause(Clause ?? (Key is RSA ? (KeyInfoClause)new RSAKeyValue((RSA)Key) : new DSAKeyValue((DSA)Key)));
			sx.KeyInfo.AddClause(new KeyInfoName("signer"));
			sx.ComputeSignature();
			d.DocumentElement.AppendChild(d.ImportNode(sx.GetXml(), true));
			return Out(d);
		}

		const string Subtree = "descendant-or-self::node()|descendant-or-self::*/@*|descendant-or-self::*/namespace::*";

		static Reference Ref(string Uri, string Digest, params Transform[] Ts)
		{
			var r = new Reference(Uri) { DigestMethod = Digest };
			foreach (Transform t in Ts)
				r.AddTransform(t);
			return r;
		}

		static XmlDsigXPathTransform XPath(string Expr)
		{
			var t = new XmlDsigXPathTransform();
			t.LoadInnerXml(Net("<X><XPath xmlns:p=\"urn:p\" xmlns:ds=\"" + Dsig + "\">" + Expr + "</XPath></X>").DocumentElement.ChildNodes);
			return t;
		}

		static Verifier Load(string Xml)
		{
			var v = new Verifier();
			v.Load(Lib(Xml).DocumentElement);
			return v;
		}

		[Fact]
		public void SignIsLicenceChecked()
		{
#pragma warning disable 618
			Assert.Throws<EElLicenseError>(() => new TElXMLSigner(null).Sign());
#pragma warning restore 618
		}

		[Fact]
		public void GenerateSignatureIsLicenceChecked()
		{
			Assert.Throws<EElLicenseError>(() => new TElXMLSigner(null).GenerateSignature());
		}

		[Fact]
		public void ValidateSignatureIsLicenceChecked()
		{
			Assert.Throws<EElLicenseError>(() => new TElXMLVerifier(null).ValidateSignature());
		}

		[Fact]
		public void ValidateReferencesIsLicenceChecked()
		{
			Verifier v = Load(NetSigned(Rsa, SignedXml.XmlDsigRSASHA1Url, sx => sx.AddReference(Ref("", SignedXml.XmlDsigSHA1Url, new XmlDsigEnvelopedSignatureTransform()))));
			Assert.Throws<EElLicenseError>(() => v.ValidateReferences());
			Assert.Throws<EElLicenseError>(() => v.ValidateReference(v.References[0]));
		}

		[Fact]
		public void NetSignedDocumentLoadsAndValidates()
		{
			string xml = NetSigned(Rsa, SignedXml.XmlDsigRSASHA256Url, sx =>
			{
				sx.AddReference(Ref("", SignedXml.XmlDsigSHA256Url, new XmlDsigEnvelopedSignatureTransform(), new XmlDsigExcC14NTransform()));
				sx.AddReference(Ref("#i1", SignedXml.XmlDsigSHA1Url));
				sx.AddReference(Ref("#xpointer(id(\"i1\"))", SignedXml.XmlDsigSHA1Url));
				sx.AddReference(Ref("#b64", SignedXml.XmlDsigSHA512Url, new XmlDsigBase64Transform()));
				sx.AddReference(Ref("", SignedXml.XmlDsigSHA1Url, XPath("not(ancestor-or-self::p:item or ancestor-or-self::ds:Signature)")));
				sx.AddReference(Ref("", SignedXml.XmlDsigSHA1Url, new XmlDsigEnvelopedSignatureTransform(), XPath("not(ancestor-or-self::p:item)")));
			});
			Verifier v = Load(xml);
			Assert.Equal(SBXMLSec.__Global.xstEnveloped, v.SignatureType);
			Assert.Equal(6, v.References.Count);
			Assert.Equal((short)3, v.SignatureMethod);
			Assert.Equal("signer", v.KeyName);
			Assert.True(v.ReferencesValid());
			Assert.True(v.SignatureValid());
			Assert.IsType<TElXMLKeyInfoRSAData>(v.SignerKeyData);
			v.RemoveSignature();
			Assert.Equal(LibOutput(new TElXMLC14NTransform(), Lib(Body).DocumentElement), LibOutput(new TElXMLC14NTransform(), v.Signature.XMLElement.OwnerDocument.DocumentElement));
			Assert.Throws<SBXMLDefs.EElXMLSecurityError>(() => v.RemoveSignature());
		}

		[Fact]
		public void ChangedCharacterFailsItsReference()
		{
			string xml = NetSigned(Rsa, SignedXml.XmlDsigRSASHA1Url, sx =>
			{
				sx.AddReference(Ref("", SignedXml.XmlDsigSHA1Url, new XmlDsigEnvelopedSignatureTransform()));
				sx.AddReference(Ref("#i1", SignedXml.XmlDsigSHA256Url));
			});
			Verifier v = Load(xml.Replace("<secret>x<", "<secret>y<"));
			Assert.False(v.ReferenceValid(v.References[0]));
			Assert.True(v.ReferenceValid(v.References[1]));
			Assert.True(v.SignatureValid());
			int at = xml.IndexOf("SignatureValue>") + 15;
			v = Load(xml.Substring(0, at) + (xml[at] == 'A' ? 'B' : 'A') + xml.Substring(at + 1));
			Assert.False(v.SignatureValid());
		}

		[Fact]
		public void WrongKeyFailsSignature()
		{
			using (var other = new RSACryptoServiceProvider(1024))
			{
				string xml = NetSigned(Rsa, SignedXml.XmlDsigRSASHA1Url, sx => sx.AddReference(Ref("", SignedXml.XmlDsigSHA1Url, new XmlDsigEnvelopedSignatureTransform())), new RSAKeyValue(other));
				Assert.False(Load(xml).SignatureValid());
			}
		}

		[Fact]
		public void DsaSignatureFromNetValidates()
		{
			string xml = NetSigned(Dsa, SignedXml.XmlDsigDSAUrl, sx => sx.AddReference(Ref("", SignedXml.XmlDsigSHA1Url, new XmlDsigEnvelopedSignatureTransform())));
			Verifier v = Load(xml);
			Assert.Equal((short)0, v.SignatureMethod);
			Assert.True(v.ReferencesValid());
			Assert.True(v.SignatureValid());
			Assert.IsType<TElXMLKeyInfoDSAData>(v.SignerKeyData);
		}

		[Fact]
		public void HmacSignatureFromNetValidates()
		{
			byte[] key = Encoding.ASCII.GetBytes("hmac secret key");
			XmlDocument d = Net(Body);
			var sx = new SignedXml(d);
			sx.AddReference(Ref("", SignedXml.XmlDsigSHA1Url, new XmlDsigEnvelopedSignatureTransform()));
			sx.ComputeSignature(new HMACSHA1(key));
			d.DocumentElement.AppendChild(d.ImportNode(sx.GetXml(), true));
			Verifier v = Load(Out(d));
			Assert.Equal((short)1, v.SignatureMethodType);
			var km = new TElHMACKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null) { Key = key };
			Assert.True(v.SignatureValid(km));
			km.Key = Encoding.ASCII.GetBytes("other key");
			Assert.False(v.SignatureValid(km));
		}

		[Fact]
		public void SignedInfoCanonicalBytesEqualNet()
		{
			string xml = NetSigned(Rsa, SignedXml.XmlDsigRSASHA1Url, sx => sx.AddReference(Ref("", SignedXml.XmlDsigSHA1Url, new XmlDsigEnvelopedSignatureTransform())));
			XmlDocument d = Net(xml);
			var si = (XmlElement)d.GetElementsByTagName("SignedInfo", Dsig)[0];
			Assert.Equal(NetOutput(new XmlDsigC14NTransform(), si.SelectNodes(Subtree)), Load(xml).SignedInfoC14N);
		}

		[Theory]
		[InlineData("http://www.w3.org/TR/2001/REC-xml-c14n-20010315", (short)1)]
		[InlineData("http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments", (short)2)]
		[InlineData("http://www.w3.org/2001/10/xml-exc-c14n#", (short)3)]
		[InlineData("http://www.w3.org/2001/10/xml-exc-c14n#WithComments", (short)4)]
		public void CanonicalBytesEqualNet(string Uri, short Method)
		{
			Transform net = (Transform)CryptoConfig.CreateFromName(Uri);
			var c = new TElXMLC14NTransform { CanonicalizationMethod = Method };
			Assert.Equal(NetOutput(net, Net(Body)), LibOutput(c, Lib(Body).DocumentElement));
			Assert.Equal(NetOutput((Transform)CryptoConfig.CreateFromName(Uri), Net(CrBody)), LibOutput(new TElXMLC14NTransform { CanonicalizationMethod = Method }, Lib(CrBody).DocumentElement));
			// a subtree, canonicalized with the namespaces in scope
			XmlDocument nd = Net(Body);
			var nodes = nd.SelectNodes("//*[local-name()='item']/descendant-or-self::node()|//*[local-name()='item']//@*|//*[local-name()='item']/namespace::*");
			TElXMLDOMDocument ld = Lib(Body);
			TElXMLDOMElement item = SBXMLUtils.__Global.FindElementById(ld.DocumentElement, "i1");
			var c2 = new TElXMLC14NTransform { CanonicalizationMethod = Method };
			Assert.Equal(Encoding.UTF8.GetString(NetOutput((Transform)CryptoConfig.CreateFromName(Uri), nodes)), Encoding.UTF8.GetString(LibOutput(c2, item)));
		}

		[Fact]
		public void Canonical11MatchesHandCheckedOutput()
		{
			const string xml = "<a xmlns=\"urn:a\" xml:lang=\"en\" xml:id=\"top\" xml:base=\"http://x/\"><!--c--><b Id=\"t\" y='1'  x='2'>t</b></a>";
			TElXMLDOMDocument d = Lib(xml);
			var c = new TElXMLC14NTransform { CanonicalizationMethod = 6 };
			Assert.Equal("<b xmlns=\"urn:a\" Id=\"t\" x=\"2\" y=\"1\" xml:base=\"http://x/\" xml:lang=\"en\">t</b>",
				Encoding.UTF8.GetString(LibOutput(c, SBXMLUtils.__Global.FindElementById(d.DocumentElement, "t"))));
			c = new TElXMLC14NTransform { CanonicalizationMethod = 7 };
			Assert.Equal("<a xmlns=\"urn:a\" xml:base=\"http://x/\" xml:id=\"top\" xml:lang=\"en\"><!--c--><b Id=\"t\" x=\"2\" y=\"1\">t</b></a>",
				Encoding.UTF8.GetString(LibOutput(c, d.DocumentElement)));
		}

		[Fact]
		public void WholeDocumentsAndPrefixListsCanonicalizeCorrectly()
		{
			const string xml = "<?pi-target some data?><!--c-->\n<inv:invoice xmlns=\"urn:example:default\" xmlns:inv=\"urn:example:invoice\" xmlns:x=\"urn:x\">" +
				"<!--in--><Seller Id=\"seller\" x:a=\"1\"><inv:Name>n</inv:Name></Seller></inv:invoice><!--after-->";
			// URI="" leaves comments out, also before a #WithComments canonicalization
			Verifier v = Load(NetSigned(Rsa, SignedXml.XmlDsigRSASHA256Url, sx => sx.AddReference(Ref("", SignedXml.XmlDsigSHA256Url, new XmlDsigEnvelopedSignatureTransform(), new XmlDsigExcC14NWithCommentsTransform()))));
			Assert.True(v.ReferencesValid());
			// exclusive C14N of the document element writes the comments and PIs around it
			Assert.Equal(NetOutput(new XmlDsigExcC14NWithCommentsTransform(), Net(xml)), LibOutput(new TElXMLC14NTransform { CanonicalizationMethod = 4 }, Lib(xml).DocumentElement));
			// listed prefixes declared on an ancestor are rendered at the apex (worked by hand, libxml2 agrees: Mono drops them too)
			var c = new TElXMLC14NTransform { CanonicalizationMethod = 3, InclusiveNamespacesPrefixList = "#default inv" };
			Assert.Equal("<Seller xmlns=\"urn:example:default\" xmlns:inv=\"urn:example:invoice\" xmlns:x=\"urn:x\" Id=\"seller\" x:a=\"1\"><inv:Name>n</inv:Name></Seller>",
				Encoding.UTF8.GetString(LibOutput(c, SBXMLUtils.__Global.FindElementById(Lib(xml).DocumentElement, "seller"))));
			// a document node is canonicalized without the XML declaration
			Assert.Equal(NetOutput(new XmlDsigC14NTransform(), Net("<?xml version=\"1.0\"?>" + xml)), LibOutput(new TElXMLC14NTransform(), Lib("<?xml version=\"1.0\"?>" + xml)));
		}

		[Fact]
		public void EnvelopedXPathAndBase64OutputsEqualNet()
		{
			string signed = NetSigned(Rsa, SignedXml.XmlDsigRSASHA1Url, sx => sx.AddReference(Ref("", SignedXml.XmlDsigSHA1Url, new XmlDsigEnvelopedSignatureTransform())));
			var env = new XmlDsigEnvelopedSignatureTransform();
			typeof(XmlDsigEnvelopedSignatureTransform).GetProperty("SignaturePosition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(env, 1);
			XmlDocument nd = Net(signed);
			env.LoadInput(nd);
			byte[] net = NetOutput(new XmlDsigC14NTransform(), env.GetOutput());
			Verifier v = Load(signed);
			Assert.Equal(net, LibOutput(new TElXMLEnvelopedSignatureTransform(), v.Signature.XMLElement.OwnerDocument.DocumentElement));

			var xp = XPath("not(ancestor-or-self::p:item)");
			xp.LoadInput(Net(Body));
			net = NetOutput(new XmlDsigC14NTransform(), xp.GetOutput());
			var lx = new TElXMLXPathTransform { XPath = "not(ancestor-or-self::p:item)" };
			lx.NamespaceMap.AddNamespace("p", "urn:p");
			Assert.Equal(Encoding.UTF8.GetString(net), Encoding.UTF8.GetString(LibOutput(lx, Lib(Body).DocumentElement)));
			// the prefix declared on the Transform element itself
			lx = new TElXMLXPathTransform();
			lx.LoadFromXML(Lib("<Transform xmlns=\"" + Dsig + "\" xmlns:p=\"urn:p\" Algorithm=\"http://www.w3.org/TR/1999/REC-xpath-19991116\"><XPath>not(ancestor-or-self::p:item)</XPath></Transform>").DocumentElement);
			Assert.Equal(Encoding.UTF8.GetString(net), Encoding.UTF8.GetString(LibOutput(lx, Lib(Body).DocumentElement)));

			var b = new XmlDsigBase64Transform();
			XmlDocument bd = Net(Body);
			net = NetOutput(b, bd.SelectNodes("//*[@Id='b64']/descendant-or-self::node()"));
			Assert.Equal(net, LibOutput(new TElXMLBase64Transform(), SBXMLUtils.__Global.FindElementById(Lib(Body).DocumentElement, "b64")));
		}

		[Fact]
		public void XPathFilter2MatchesHandCheckedOutput()
		{
			var f = new TElXMLXPathFilter2Transform();
			f.Add(new TElXMLXPathFilterItem { Filter = SBXMLTransform.__Global.xfSubtract, XPath = "//*[local-name()='item']" });
			f.Add(new TElXMLXPathFilterItem { Filter = SBXMLTransform.__Global.xfSubtract, XPath = "//*[local-name()='secret']" });
			TElXMLDOMDocument d = Lib("<r><a>1</a><item><b/></item><secret>s</secret><c/></r>");
			Assert.Equal("<r><a>1</a><c></c></r>", Encoding.UTF8.GetString(LibOutput(f, d.DocumentElement)));
			// after the enveloped signature transform, on the nodes it hands on
			var chain = new TElXMLTransformChain("");
			chain.Add(new TElXMLEnvelopedSignatureTransform());
			chain.Add(f);
			d = Lib("<r><a>1</a><item><b/></item><secret>s</secret><Signature xmlns=\"" + Dsig + "\"/></r>");
			Assert.Equal("<r><a>1</a></r>", Encoding.UTF8.GetString(chain.TransformData(d.DocumentElement)));
			// on one element, and after a transform that hands on several subtrees, only those are filtered
			var lx = new TElXMLXPathTransform { XPath = "not(self::b)" };
			Assert.Equal("<a>1</a>", Encoding.UTF8.GetString(LibOutput(f, d.DocumentElement.FirstChild)));
			Assert.Equal("<item></item>", Encoding.UTF8.GetString(LibOutput(lx, d.DocumentElement.ChildNodes[1])));
			chain = new TElXMLTransformChain("");
			chain.Add(new TElXMLXPathTransform { XPath = "ancestor-or-self::item or ancestor-or-self::secret" });
			chain.Add(lx);
			Assert.Equal("<item></item><secret>s</secret>", Encoding.UTF8.GetString(chain.TransformData(d.DocumentElement)));
		}

		[Theory]
		[InlineData((short)2, SignedXml.XmlDsigRSASHA1Url, (short)1)]
		[InlineData((short)3, SignedXml.XmlDsigRSASHA256Url, (short)3)]
		[InlineData((short)5, SignedXml.XmlDsigRSASHA512Url, (short)2)]
		public void SignerOutputValidatesInNet(short Method, string Uri, short C14N)
		{
			TElXMLDOMDocument d = Lib(Body);
			var s = new Signer { SignatureMethod = Method, KeyName = "k1", CanonicalizationMethod = C14N };
			var kd = new TElXMLKeyInfoRSAData(true);
			kd.RSAKeyMaterial.Assign(RsaKey(true));
			s.KeyData = kd;
			var r = new TElXMLReference { URI = "", URINode = d.DocumentElement, DigestMethod = SBXMLSec.__Global.xdmSHA256 };
			r.TransformChain.Add(new TElXMLEnvelopedSignatureTransform());
			s.References.Add(r);
			var r2 = new TElXMLReference { URI = "#i1", URINode = SBXMLUtils.__Global.FindElementById(d.DocumentElement, "i1"), DigestMethod = SBXMLSec.__Global.xdmSHA1 };
			r2.TransformChain.Add(new TElXMLC14NTransform { CanonicalizationMethod = 3 });
			s.References.Add(r2);
			s.UpdateReferencesDigest();
			XmlDocument nd = Net(Body);
			Assert.Equal(SHA1.Create().ComputeHash(NetOutput(new XmlDsigExcC14NTransform(), nd.SelectNodes("//*[@Id='i1']/descendant-or-self::node()|//*[@Id='i1']//@*|//*[@Id='i1']/namespace::*"))), r2.DigestValue);
			s.SignInto(d.DocumentElement, Uri);

			XmlDocument back = Net(Text(d));
			Verifier v0 = Load(Text(d));
			Assert.Equal("TTT", (v0.ReferenceValid(v0.References[0]) ? "T" : "F") + (v0.ReferenceValid(v0.References[1]) ? "T" : "F") + (v0.SignatureValid() ? "T" : "F"));
			var sx = new SignedXml(back);
			sx.LoadXml((XmlElement)back.GetElementsByTagName("Signature", Dsig)[0]);
			Assert.True(sx.CheckSignature(Rsa));
			Assert.Contains("<KeyName>k1</KeyName>", back.OuterXml.Replace("ds:", ""));
			// and the library reads its own output back
			Verifier v = Load(Text(d));
			Assert.True(v.ReferencesValid());
			Assert.True(v.SignatureValid());
		}

		[Fact]
		public void DsaAndHmacSignerOutputValidatesInNet()
		{
			TElXMLDOMDocument d = Lib(Body);
			var kd = new TElXMLKeyInfoDSAData(true);
			kd.DSAKeyMaterial.Assign(DsaKey());
			var s = new Signer { SignatureMethod = 0, KeyData = kd };
			s.Signature.SignaturePrefix = "";
			var r = new TElXMLReference { URI = "", URINode = d.DocumentElement };
			r.TransformChain.Add(new TElXMLEnvelopedSignatureTransform());
			s.References.Add(r);
			s.UpdateReferencesDigest();
			s.SignInto(d.DocumentElement, SignedXml.XmlDsigDSAUrl);
			XmlDocument back = Net(Text(d));
			var sx = new SignedXml(back);
			sx.LoadXml((XmlElement)back.GetElementsByTagName("Signature", Dsig)[0]);
			Assert.True(sx.CheckSignature(Dsa));

			byte[] key = Encoding.ASCII.GetBytes("hmac secret key");
			d = Lib(Body);
			var hk = new TElXMLKeyInfoHMACData(true);
			hk.Key.Key = key;
			s = new Signer { SignatureMethodType = 1, MACMethod = 3, KeyData = hk, IncludeKey = false };
			r = new TElXMLReference { URI = "", URINode = d.DocumentElement };
			r.TransformChain.Add(new TElXMLEnvelopedSignatureTransform());
			s.References.Add(r);
			s.UpdateReferencesDigest();
			s.Signature.SignedInfo.SignatureMethod.HMACOutputLength = 256;
			s.SignInto(d.DocumentElement, "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256");
			back = Net(Text(d));
			sx = new SignedXml(back);
			sx.LoadXml((XmlElement)back.GetElementsByTagName("Signature", Dsig)[0]);
			Assert.True(sx.CheckSignature(new HMACSHA256(key)));
			Verifier v = Load(Text(d));
			Assert.Equal(256, v.Signature.SignedInfo.SignatureMethod.HMACOutputLength);
			Assert.True(v.SignatureValid(hk.Key));
		}

		[Fact]
		public void WrongKeyTypeOrMethodIsRejected()
		{
			var s = new Signer { SignatureMethod = 0, KeyData = new TElXMLKeyInfoRSAData(true) };
			((TElXMLKeyInfoRSAData)s.KeyData).RSAKeyMaterial.Assign(RsaKey(true));
			Assert.Throws<SBXMLDefs.EElXMLSecurityError>(() => s.SignInto(null, SignedXml.XmlDsigDSAUrl));
			s = new Signer { SignatureMethodType = 1, MACMethod = 9, KeyData = new TElXMLKeyInfoHMACData(true) };
			Assert.Throws<SBXMLDefs.EElXMLSecurityError>(() => s.SignInto(null, ""));
		}

		[Fact]
		public void UnknownTransformOrDigestIsRejected()
		{
			string xml = NetSigned(Rsa, SignedXml.XmlDsigRSASHA1Url, sx => sx.AddReference(Ref("", SignedXml.XmlDsigSHA1Url, new XmlDsigEnvelopedSignatureTransform())));
			Verifier v = Load(xml.Replace(SignedXml.XmlDsigEnvelopedSignatureTransformUrl, "urn:unknown-transform"));
			Assert.Throws<SBXMLDefs.EElXMLTransformError>(() => v.ReferenceValid(v.References[0]));
			Assert.Throws<SBXMLDefs.EElXMLError>(() => Load(xml.Replace(SignedXml.XmlDsigSHA1Url, "urn:unknown-digest")));
			Assert.Throws<SBXMLDefs.EElXMLSecurityError>(() => new TElXMLReference { DigestMethod = 7, URIData = new byte[1] }.UpdateDigestValue());
			Assert.Throws<SBXMLDefs.EElXMLSecurityError>(() => Load(xml.Replace(SignedXml.XmlDsigRSASHA1Url, "urn:unknown-signature")));
		}

		[Fact]
		public void ObjectAndManifestRoundTrip()
		{
			XmlDocument d = Net("<r/>");
			var sx = new SignedXml(d) { SigningKey = Rsa };
			sx.AddObject(new DataObject { Id = "o1", Data = Net("<payload xmlns=\"urn:x\">p</payload>").ChildNodes });
			string m = "<Manifest xmlns=\"" + Dsig + "\" Id=\"man\"><Reference URI=\"urn:ext\"><DigestMethod Algorithm=\"" + SignedXml.XmlDsigSHA1Url +
				"\"/><DigestValue>" + Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes("ext"))) + "</DigestValue></Reference></Manifest>";
			sx.AddObject(new DataObject { Id = "m1", Data = Net(m).ChildNodes });
			sx.AddReference(Ref("#o1", SignedXml.XmlDsigSHA1Url));
			sx.AddReference(new Reference("#m1") { Type = "http://www.w3.org/2000/09/xmldsig#Manifest", DigestMethod = SignedXml.XmlDsigSHA256Url });
			sx.ComputeSignature();
			d.DocumentElement.AppendChild(d.ImportNode(sx.GetXml(), true));
			Verifier v = Load(Out(d));
			Assert.Equal(2, v.Signature.Objects.Count);
			Assert.Equal("o1", v.Signature.Objects[0].ID);
			Assert.True(v.ReferencesValid());
			Assert.False(v.SignatureValid());	// no key info: the key must be given
			var kd = new TElXMLKeyInfoRSAData(true);
			kd.RSAKeyMaterial.Assign(RsaKey(false));
			v.KeyData = kd;
			Assert.True(v.SignatureValid());
			var man = Assert.IsType<TElXMLManifest>(v.Signature.Objects[1].DataList[0]);
			Assert.Equal("man", man.ID);
			man[0].URIData = Encoding.ASCII.GetBytes("ext");
			Assert.True(v.ReferenceValid(man[0]));

			TElXMLDOMDocument nd = new TElXMLDOMDocument();
			v.Signature.SignaturePrefix = "";	// saved as loaded: without a prefix
			nd.AppendChild(v.Signature.SaveToXML(nd));
			Verifier v2 = Load(Text(nd));
			Assert.Equal(v.Signature.SignatureValue.Value, v2.Signature.SignatureValue.Value);
			Assert.Equal("man", ((TElXMLManifest)v2.Signature.Objects[1].DataList[0]).ID);
			Assert.Equal(v.SignedInfoC14N, v2.SignedInfoC14N);
		}

		[Theory]
		[InlineData(SBXMLSec.__Global.xdmMD5, "MD5")]
		[InlineData(SBXMLSec.__Global.xdmSHA1, "SHA1")]
		[InlineData(SBXMLSec.__Global.xdmSHA224, "SHA224")]
		[InlineData(SBXMLSec.__Global.xdmSHA256, "SHA256")]
		[InlineData(SBXMLSec.__Global.xdmSHA384, "SHA384")]
		[InlineData(SBXMLSec.__Global.xdmSHA512, "SHA512")]
		[InlineData(SBXMLSec.__Global.xdmRIPEMD160, "RIPEMD160")]
		public void DigestMethodsAgreeWithNet(short Method, string Name)
		{
			byte[] data = Encoding.UTF8.GetBytes(Body);
			byte[] expected;
			if (Name == "SHA224")
			{
				var bc = new Org.BouncyCastle.Crypto.Digests.Sha224Digest();
				bc.BlockUpdate(data, 0, data.Length);
				expected = new byte[28];
				bc.DoFinal(expected, 0);
			}
			else
				expected = HashAlgorithm.Create(Name).ComputeHash(data);
			var r = new TElXMLReference { DigestMethod = Method, URIData = data, URI = "urn:x" };
			r.UpdateDigestValue();
			Assert.Equal(expected, r.DigestValue);
			// the method survives saving and loading by its URI
			var d = new TElXMLDOMDocument();
			var back = new TElXMLReference();
			back.LoadFromXML(r.SaveToXML(d));
			Assert.Equal(Method, back.DigestMethod);
			Assert.Equal(expected, back.DigestValue);
			Assert.Equal(Method, SBXMLSec.__Global.URIToDigestMethod(SBXMLSec.__Global.DigestMethodToURI(Method)));
		}

		[Theory]
		[InlineData((short)0, "HMACMD5")]
		[InlineData((short)1, "HMACSHA1")]
		[InlineData((short)3, "HMACSHA256")]
		[InlineData((short)4, "HMACSHA384")]
		[InlineData((short)5, "HMACSHA512")]
		[InlineData((short)6, "HMACRIPEMD160")]
		public void HmacMethodsAgreeWithNet(short Method, string Name)
		{
			byte[] key = Encoding.ASCII.GetBytes("0123456789"), data = Encoding.UTF8.GetBytes(Body);
			var km = new TElHMACKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null) { Key = key };
			var net = (KeyedHashAlgorithm)CryptoConfig.CreateFromName(Name);
			net.Key = key;
			Assert.Equal(net.ComputeHash(data), new Signer().Mac(data, km, Method));
		}

		[Theory]
		[InlineData((short)1, "MD5")]
		[InlineData((short)2, "SHA1")]
		[InlineData((short)3, "SHA256")]
		[InlineData((short)4, "SHA384")]
		[InlineData((short)5, "SHA512")]
		[InlineData((short)6, "RIPEMD160")]
		public void RsaMethodsAgreeWithNet(short Method, string Name)
		{
			byte[] data = Encoding.UTF8.GetBytes(Body);
			byte[] net = Rsa.SignData(data, Name);
			Assert.Equal(net, new Signer().Rsa(data, RsaKey(true), Method));
			Assert.True(new Verifier().Rsa(data, net, RsaKey(false), Method));
			net[3] ^= 1;
			Assert.False(new Verifier().Rsa(data, net, RsaKey(false), Method));
			Assert.Throws<SBXMLDefs.EElXMLSecurityError>(() => new Signer().Rsa(data, RsaKey(true), 7));
		}

		[Fact]
		public void SignatureMethodParametersSurviveLoading()
		{
			var sm = new TElXMLSignatureMethodType { Algorithm = "urn:gost", Parameters = new TElXMLGOSTR3411Parameters { DigestParameter = "urn:oid:1.2.643.2.2.30.1" } };
			var d = new TElXMLDOMDocument();
			var back = new TElXMLSignatureMethodType();
			back.LoadFromXML(sm.SaveToXML(d));
			Assert.Equal("urn:gost", back.Algorithm);
			Assert.Equal("urn:oid:1.2.643.2.2.30.1", Assert.IsType<TElXMLGOSTR3411Parameters>(back.Parameters).DigestParameter);
		}

		[Fact]
		public void ExclusivePrefixListIsSaved()	// its canonical form: WholeDocumentsAndPrefixListsCanonicalizeCorrectly
		{
			var c = new TElXMLC14NTransform { CanonicalizationMethod = 3, InclusiveNamespacesPrefixList = "u #default" };
			var back = new TElXMLC14NTransform();
			back.LoadFromXML(c.SaveToXML(new TElXMLDOMDocument()));
			Assert.Equal("u #default", back.InclusiveNamespacesPrefixList);
		}

		[Fact]
		public void TransformChainLoadsC14N11AndFilter2()	// a union re-adding a node below a removed one is not rendered
		{
			TElXMLDOMDocument d = Lib("<Transforms xmlns=\"" + Dsig + "\"><Transform Algorithm=\"http://www.w3.org/2002/06/xmldsig-filter2\">" +
				"<XPath xmlns=\"http://www.w3.org/2002/06/xmldsig-filter2\" Filter=\"intersect\">//*[local-name()='r']</XPath>" +
				"<XPath xmlns=\"http://www.w3.org/2002/06/xmldsig-filter2\" Filter=\"subtract\">//*[local-name()='item']</XPath>" +
				"</Transform>" +
				"<Transform Algorithm=\"http://www.w3.org/2006/12/xml-c14n11#WithComments\"/></Transforms>");
			var chain = new TElXMLTransformChain("");
			chain.LoadFromXML(d.DocumentElement);
			Assert.Equal((short)7, ((TElXMLC14NTransform)chain.get_TransformsDefault(1)).CanonicalizationMethod);
			TElXMLDOMDocument data = Lib("<r><a>1</a><!--c--><item><b/><z/></item><secret>s</secret></r>");
			Assert.Equal("<r><a>1</a><!--c--><secret>s</secret></r>", Encoding.UTF8.GetString(chain.TransformData(data.DocumentElement)));
		}

		[Fact]
		public void EnvelopingSignatureValidatesInNet()
		{
			TElXMLDOMDocument d = Lib("<r><data>payload</data></r>");
			var kd = new TElXMLKeyInfoRSAData(true);
			kd.RSAKeyMaterial.Assign(RsaKey(true));
			var s = new Signer { SignatureType = SBXMLSec.__Global.xstEnveloping, EnvelopingObjectID = "obj", SignatureMethod = 2, KeyData = kd };
			s.References.Add(new TElXMLReference { URI = "#obj" });
			Assert.Equal("Signature", s.SignInto(d.DocumentElement.FirstChild, SignedXml.XmlDsigRSASHA1Url).LocalName);
			XmlDocument back = Net(Text(d));
			var sx = new SignedXml(back);
			sx.LoadXml((XmlElement)back.GetElementsByTagName("Signature", Dsig)[0]);
			Assert.True(sx.CheckSignature(Rsa));
			Assert.Throws<SBXMLDefs.EElXMLSecurityError>(() => new Signer { SignatureType = SBXMLSec.__Global.xstEnveloping, KeyData = kd }.SignInto(null, SignedXml.XmlDsigRSASHA1Url));
			// a reference whose digest cannot be made stops the signing
			s = new Signer { SignatureMethod = 2, KeyData = kd };
			s.References.Add(new TElXMLReference { URI = "#none" });
			Assert.Throws<SBXMLDefs.EElXMLSecurityError>(() => s.SignInto(Lib("<r/>").DocumentElement, SignedXml.XmlDsigRSASHA1Url));
		}

		[Fact]
		public void X509KeyInfoWorksBothWays()
		{
			var cert = PkiFixture.El(PkiFixture.Leaf);
			byte[] p8 = PkiFixture.Pkcs8(PkiFixture.LeafKey.Private);
			cert.LoadKeyFromBuffer(p8, 0, p8.Length);
			TElXMLDOMDocument d = Lib(Body);
			var s = new Signer { SignatureMethod = 3, KeyData = new TElXMLKeyInfoX509Data(true) { Certificate = cert } };
			var r = new TElXMLReference { URI = "", URINode = d.DocumentElement };
			r.TransformChain.Add(new TElXMLEnvelopedSignatureTransform());
			s.References.Add(r);
			s.UpdateReferencesDigest();
			s.SignInto(d.DocumentElement, SignedXml.XmlDsigRSASHA256Url);
			XmlDocument back = Net(Text(d));
			var sx = new SignedXml(back);
			sx.LoadXml((XmlElement)back.GetElementsByTagName("Signature", Dsig)[0]);
			Assert.True(sx.CheckSignature(new System.Security.Cryptography.X509Certificates.X509Certificate2(PkiFixture.Leaf.GetEncoded()), true));

			Verifier v = Load(Text(d));
			Assert.True(v.SignatureValid());
			Assert.Equal(cert.SerialNumber, v.SignerCertificate.SerialNumber);
		}
	}

	static class StreamExt
	{
		public static byte[] ReadAll(this Stream S)
		{
			var ms = new MemoryStream();
			S.CopyTo(ms);
			return ms.ToArray();
		}
	}
}
