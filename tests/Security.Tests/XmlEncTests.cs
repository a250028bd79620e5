using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using RsaPrivateKeyStructure = Org.BouncyCastle.Asn1.Pkcs.RsaPrivateKeyStructure;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using SBUtils;
using SBXMLCore;
using SBXMLDefs;
using SBXMLEnc;
using SBXMLSec;
using Xunit;

namespace Security.Tests
{
	/// <summary>Opens the steps behind the licence-checked Encrypt.</summary>
	class Enc : TElXMLEncryptor
	{
		public void Run(byte[] Data) { InternalEncrypt(Data); }
		public byte[] Data(byte[] Buf, TElXMLKeyInfoSymmetricData K, short M) { return EncryptData(Buf, K.Key, M); }
		public byte[] Wrap(byte[] Key, byte[] Kek, short M) { return KeyWrapEncrypt(Key, Kek, M); }
		public byte[] Transport(byte[] Key, SBPublicKeyCrypto.TElRSAKeyMaterial R, short M) { return KeyTransportEncrypt(Key, R, M); }
	}

	/// <summary>Opens the steps behind the licence-checked Decrypt.</summary>
	class Dec : TElXMLDecryptor
	{
		public int Run(TElXMLDOMDocument D) { return InternalDecrypt(D); }
		public byte[] Unwrap(byte[] Key, byte[] Kek, short M) { return KeyWrapDecrypt(Key, Kek, M); }
		public byte[] Transport(byte[] Key, SBPublicKeyCrypto.TElRSAKeyMaterial R, short M) { return KeyTransportDecrypt(Key, R, M); }
	}

	public class XmlEncTests
	{
		const string Doc = "<root><card no=\"1\">secret &amp; more</card><tail/></root>";
		static readonly byte[] Plain = Encoding.UTF8.GetBytes("binary payload of some length, 0123456789");
		static readonly AsymmetricCipherKeyPair Rsa = NewRsa();

		static AsymmetricCipherKeyPair NewRsa()
		{
			var g = new RsaKeyPairGenerator();
			g.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
			return g.GenerateKeyPair();
		}

		static byte[] Rnd(int N)
		{
			byte[] b = new byte[N];
			new Random(N).NextBytes(b);
			return b;
		}

		static TElXMLKeyInfoSymmetricData Sym(byte[] Key)
		{
			var k = new TElXMLKeyInfoSymmetricData(true);
			k.Key.Key = Key;
			return k;
		}

		static TElXMLKeyInfoRSAData RsaData()
		{
			var k = new TElXMLKeyInfoRSAData(true);
			var p = (RsaPrivateCrtKeyParameters)Rsa.Private;
			byte[] der = new RsaPrivateKeyStructure(p.Modulus, p.PublicExponent, p.Exponent, p.P, p.Q, p.DP, p.DQ, p.QInv).GetEncoded();
			k.RSAKeyMaterial.LoadSecret(der, 0, der.Length);
			return k;
		}

		static RSA NetRsa(AsymmetricCipherKeyPair Pair = null)
		{
			var p = (RsaPrivateCrtKeyParameters)(Pair ?? Rsa).Private;
			RSA r = new RSACryptoServiceProvider();
			r.ImportParameters(DotNetUtilities.ToRSAParameters(p));
			return r;
		}

		static SymmetricAlgorithm NetAlg(short Method, byte[] Key)
		{
			SymmetricAlgorithm a = Method == 0 ? TripleDES.Create() : Method == 3 ? (SymmetricAlgorithm)DES.Create() : Aes.Create();
			a.Key = Key;
			return a;
		}

		static TElXMLDOMDocument LibDoc(string Xml)
		{
			return XmlDocumentTests.Load(Encoding.UTF8.GetBytes(Xml));
		}

		/// <summary>The library's EncryptedData as .NET reads it.</summary>
		static EncryptedData NetData(Enc E, out XmlDocument X)
		{
			X = new XmlDocument { PreserveWhitespace = true };
			X.LoadXml(E.SaveToDocument().DocumentElement.OuterXML);
			var ed = new EncryptedData();
			ed.LoadXml(X.DocumentElement);
			return ed;
		}

		static Enc NewEnc(short Method, byte[] Key, short Type = 2)
		{
			return new Enc { EncryptionMethod = Method, KeyData = Sym(Key), EncryptedDataType = Type };
		}

		static Dec Load(XmlElement E)
		{
			var d = new Dec();
			d.Load(LibDoc(E.OuterXml));
			return d;
		}

		[Fact]
		public void EncryptStopsAtTheLicenceCheck()
		{
			var e = new TElXMLEncryptor { KeyData = Sym(Rnd(16)), EncryptionMethod = 1 };
			Assert.Throws<EElLicenseError>(() => e.Encrypt(LibDoc(Doc).DocumentElement));
		}

		[Fact]
		public void DecryptStopsAtTheLicenceCheck()
		{
			var e = NewEnc(1, Rnd(16));
			e.Run(Plain);
			var d = new TElXMLDecryptor { KeyData = Sym(Rnd(16)) };
			d.Load(e.SaveToDocument());
			Assert.Throws<EElLicenseError>(() => d.Decrypt(new TElXMLDOMDocument()));
		}

		[Theory]
		[InlineData(1, 16, EncryptedXml.XmlEncAES128Url)]
		[InlineData(1, 24, EncryptedXml.XmlEncAES192Url)]
		[InlineData(1, 32, EncryptedXml.XmlEncAES256Url)]
		[InlineData(0, 24, EncryptedXml.XmlEncTripleDESUrl)]
		[InlineData(3, 8, EncryptedXml.XmlEncDESUrl)]
		public void CipherValueDecryptsWithNet(short Method, int KeyLen, string Uri)
		{
			byte[] key = Rnd(KeyLen);
			var e = NewEnc(Method, key);
			e.MimeType = "text/plain";
			e.Run(Plain);
			EncryptedData ed = NetData(e, out _);
			Assert.Equal(Uri, ed.EncryptionMethod.KeyAlgorithm);
			Assert.Equal("text/plain", ed.MimeType);
			Assert.Equal(Plain, new EncryptedXml().DecryptData(ed, NetAlg(Method, key)));
		}

		[Theory]
		[InlineData(1, 16)]
		[InlineData(1, 32)]
		[InlineData(0, 24)]
		public void DecryptsWhatNetEncrypted(short Method, int KeyLen)
		{
			byte[] key = Rnd(KeyLen);
			var x = new XmlDocument();
			x.LoadXml(Doc);
			var card = (XmlElement)x.DocumentElement.FirstChild;
			SymmetricAlgorithm alg = NetAlg(Method, key);
			var ed = new EncryptedData
			{
				Type = EncryptedXml.XmlEncElementUrl,
				EncryptionMethod = new EncryptionMethod(Method == 0 ? EncryptedXml.XmlEncTripleDESUrl : KeyLen == 16 ? EncryptedXml.XmlEncAES128Url : EncryptedXml.XmlEncAES256Url),
				CipherData = new CipherData(new EncryptedXml().EncryptData(card, alg, false))
			};
			Dec d = Load(ed.GetXml());
			Assert.Equal(0, d.EncryptedDataType);
			d.KeyData = Sym(key);
			var owner = new TElXMLDOMDocument();
			Assert.Equal(0, d.Run(owner));
			Assert.Equal("card", d.DecryptedNode.NodeName);
			Assert.Equal("secret & more", ((TElXMLDOMElement)d.DecryptedNode).TextContent);
		}

		[Fact]
		public void ContentModeGivesTheNodeList()
		{
			byte[] key = Rnd(16);
			var x = new XmlDocument();
			x.LoadXml(Doc);
			var ed = new EncryptedData
			{
				Type = EncryptedXml.XmlEncElementContentUrl,
				EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES128Url),
				CipherData = new CipherData(new EncryptedXml().EncryptData(x.DocumentElement, NetAlg(1, key), true))
			};
			Dec d = Load(ed.GetXml());
			d.KeyData = Sym(key);
			Assert.Equal(0, d.Run(new TElXMLDOMDocument()));
			Assert.Equal(2, d.DecryptedNodeList.Length);
			Assert.Equal("tail", d.DecryptedNodeList[1].NodeName);
		}

		[Theory]
		[InlineData(1, 16)]
		[InlineData(2, 24)]
		[InlineData(3, 32)]
		public void AesKeyWrapMatchesNet(short Method, int KekLen)
		{
			byte[] kek = Rnd(KekLen), cek = Rnd(32);
			byte[] wrapped = new Enc().Wrap(cek, kek, Method);
			Assert.Equal(EncryptedXml.EncryptKey(cek, NetAlg(1, kek)), wrapped);
			Assert.Equal(cek, new Dec().Unwrap(wrapped, kek, Method));
		}

		[Fact]
		public void TripleDesKeyWrapMatchesNet()
		{
			byte[] kek = Rnd(24), cek = Rnd(24);
			byte[] wrapped = new Enc().Wrap(cek, kek, 0);
			Assert.Equal(40, wrapped.Length);
			Assert.Equal(cek, EncryptedXml.DecryptKey(wrapped, NetAlg(0, kek)));
			Assert.Equal(cek, new Dec().Unwrap(EncryptedXml.EncryptKey(cek, NetAlg(0, kek)), kek, 0));
		}

		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		public void RsaKeyTransportMatchesNet(short Method)
		{
			byte[] cek = Rnd(32);
			var km = RsaData().RSAKeyMaterial;
			Assert.Equal(cek, EncryptedXml.DecryptKey(new Enc().Transport(cek, km, Method), NetRsa(), Method == 1));
			Assert.Equal(cek, new Dec().Transport(EncryptedXml.EncryptKey(cek, NetRsa(), Method == 1), km, Method));
		}

		[Theory]
		[InlineData(0, (short)0, EncryptedXml.XmlEncRSA15Url)]
		[InlineData(0, (short)1, EncryptedXml.XmlEncRSAOAEPUrl)]
		[InlineData(1, (short)3, EncryptedXml.XmlEncAES256KeyWrapUrl)]
		[InlineData(1, (short)0, EncryptedXml.XmlEncTripleDESKeyWrapUrl)]
		public void EncryptedKeyOpensWithNetAndLibrary(short KeyType, short Method, string Uri)
		{
			byte[] cek = Rnd(32), kek = Rnd(Method == 0 ? 24 : 32);
			var e = NewEnc(1, cek);
			e.EncryptKey = true;
			e.KeyEncryptionType = KeyType;
			e.KeyTransportMethod = Method;
			e.KeyWrapMethod = Method;
			e.KeyName = "kek";
			e.KeyEncryptionKeyData = KeyType == 0 ? (TElXMLKeyInfoData)RsaData() : Sym(kek);
			e.Run(Plain);

			EncryptedData ed = NetData(e, out XmlDocument x);
			var ek = new EncryptedKey();
			ek.LoadXml((XmlElement)x.GetElementsByTagName("EncryptedKey", EncryptedXml.XmlEncNamespaceUrl)[0]);
			Assert.Equal(Uri, ek.EncryptionMethod.KeyAlgorithm);
			byte[] key = KeyType == 0 ? EncryptedXml.DecryptKey(ek.CipherData.CipherValue, NetRsa(), Method == 1)
				: EncryptedXml.DecryptKey(ek.CipherData.CipherValue, NetAlg(Method == 0 ? (short)0 : (short)1, kek));
			Assert.Equal(cek, key);
			Assert.Equal(Plain, new EncryptedXml().DecryptData(ed, NetAlg(1, key)));

			Dec d = Load(x.DocumentElement);
			Assert.True(d.EncryptKey);
			Assert.Equal("kek", d.KeyName);
			d.KeyEncryptionKeyData = KeyType == 0 ? (TElXMLKeyInfoData)RsaData() : Sym(kek);
			Assert.Equal(0, d.Run(null));
			Assert.Equal(Plain, d.DecryptedData);
		}

		[Fact]
		public void NetEncryptedKeyOpensInLibrary()
		{
			byte[] cek = Rnd(16), kek = Rnd(16);
			var x = new XmlDocument();
			x.LoadXml(Doc);
			var ek = new EncryptedKey
			{
				EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES128KeyWrapUrl),
				CipherData = new CipherData(EncryptedXml.EncryptKey(cek, NetAlg(1, kek)))
			};
			var ed = new EncryptedData
			{
				Type = EncryptedXml.XmlEncElementUrl,
				EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES128Url),
				CipherData = new CipherData(new EncryptedXml().EncryptData(x.DocumentElement, NetAlg(1, cek), false))
			};
			ed.KeyInfo.AddClause(new KeyInfoEncryptedKey(ek));
			Dec d = Load(ed.GetXml());
			Assert.Equal(1, d.KeyWrapMethod);
			d.KeyEncryptionKeyData = Sym(kek);
			Assert.Equal(0, d.Run(new TElXMLDOMDocument()));
			Assert.Equal("root", d.DecryptedNode.NodeName);
		}

		[Theory]
		[InlineData(2, 16)]
		[InlineData(2, 32)]
		[InlineData(4, 16)]
		public void CamelliaAndArcfourRoundTrip(short Method, int KeyLen)
		{
			byte[] key = Rnd(KeyLen);
			var e = NewEnc(Method, key);
			e.Run(Plain);
			byte[] cv = e.EncryptedData.CipherData.CipherValue;
			IBufferedCipher bc = CipherUtilities.GetCipher(Method == 4 ? "RC4" : "CAMELLIA/CBC/PKCS7PADDING");
			int iv = Method == 4 ? 0 : 16;
			bc.Init(false, Method == 4 ? (ICipherParameters)new KeyParameter(key) : new ParametersWithIV(new KeyParameter(key), cv, 0, 16));
			Assert.Equal(Plain, bc.DoFinal(cv, iv, cv.Length - iv));
			if (Method == 4)
				Assert.Equal(KeyLen, e.EncryptedData.EncryptionMethod.KeySize);
			var d = new Dec { KeyData = Sym(key) };
			d.Load(e.SaveToDocument());
			Assert.Equal(Method, d.EncryptionMethod);
			Assert.Equal(0, d.Run(null));
			Assert.Equal(Plain, d.DecryptedData);
		}

		static byte[] Flip(byte[] K)
		{
			byte[] b = (byte[])K.Clone();
			b[0] ^= 0x10;
			return b;
		}

		[Fact]
		public void WrongKeysFailAsTheCodeSays()
		{
			byte[] key = Rnd(16);
			var e = NewEnc(1, key);
			((TElXMLKeyInfoSymmetricData)e.KeyData).Key.IV = new byte[16];
			e.Run(Plain);
			var d = new Dec { KeyData = Sym(Flip(key)) };
			d.Load(e.SaveToDocument());
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_INVALID_KEY, d.Run(null));

			byte[] kek = Rnd(32), kek3 = Rnd(24);
			Assert.Throws<EElXMLDecryptionError>(() => new Dec().Unwrap(new Enc().Wrap(key, kek, 3), Flip(kek), 3));
			Assert.Throws<EElXMLDecryptionError>(() => new Dec().Unwrap(new Enc().Wrap(kek3, kek3, 0), Flip(kek3), 0));
		}

		[Fact]
		public void EncryptorRejectsBadSettings()
		{
			Assert.Throws<EElXMLEncryptionError>(() => new Enc().Run(Plain));
			Assert.Throws<EElXMLEncryptionError>(() => new Enc { KeyData = RsaData() }.Run(Plain));
			Assert.Throws<EElXMLEncryptionError>(() => NewEnc(1, Rnd(20)).Run(Plain));
			Assert.Throws<EElXMLEncryptionError>(() => NewEnc(9, Rnd(16)).Run(Plain));
			var e = NewEnc(1, Rnd(16));
			e.EncryptKey = true;
			Assert.Throws<EElXMLEncryptionError>(() => e.Run(Plain));
			e.KeyEncryptionKeyData = Sym(Rnd(16));
			Assert.Throws<EElXMLEncryptionError>(() => e.Run(Plain));
			e.KeyEncryptionType = 1;
			e.KeyWrapMethod = 3;
			Assert.Throws<EElXMLEncryptionError>(() => e.Run(Plain));
			Assert.Throws<EElXMLEncryptionError>(() => new Enc().Wrap(Rnd(12), Rnd(16), 1));
			Assert.Throws<EElXMLEncryptionError>(() => new Enc().Wrap(Rnd(20), Rnd(24), 0));
			Assert.Throws<EElXMLEncryptionError>(() => new Enc().Save(new TElXMLDOMDocument()));
			Assert.Throws<EElXMLEncryptionError>(() => new Enc { EncryptedDataType = 0 }.Encrypt(Plain));
			Assert.Throws<EElXMLEncryptionError>(() => new Enc { EncryptedDataType = 1 }.Encrypt(Plain));
		}

		[Fact]
		public void DecryptorReportsErrorCodes()
		{
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_NO_ENCRYPTEDDATA, new Dec().Run(null));
			var e = NewEnc(1, Rnd(16), 0);
			e.Run(Encoding.UTF8.GetBytes("<a/><b/>"));
			var d = new Dec();
			d.Load(e.SaveToDocument());
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_NO_DOCUMENT, d.Run(null));
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_NO_KEY_DATA, d.Run(new TElXMLDOMDocument()));
			d.KeyData = RsaData();
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_INVALID_KEY_DATA, d.Run(new TElXMLDOMDocument()));
			d.KeyData = e.KeyData;
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_BAD_DECRYPTED_DATA, d.Run(new TElXMLDOMDocument()));

			e = NewEnc(4, Rnd(16));
			e.Run(Plain);
			d = new Dec { KeyData = Sym(Rnd(8)) };
			d.Load(e.SaveToDocument());
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_BAD_KEY_LENGTH, d.Run(null));
			d.EncryptedData.EncryptionMethod.KeySize = 0;
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_BAD_KEYSIZE, d.Run(null));
		}

		[Fact]
		public void DecryptorChecksTheKeyEncryptionKey()
		{
			var e = NewEnc(1, Rnd(16));
			e.EncryptKey = true;
			e.KeyEncryptionKeyData = RsaData();
			e.KeyTransportMethod = 1;
			e.Run(Plain);
			TElXMLDOMDocument doc = e.SaveToDocument();
			var d = new Dec();
			d.Load(doc);
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_KEK_NO_KEY_DATA, d.Run(null));
			d.KeyEncryptionKeyData = Sym(Rnd(16));
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_KEK_INVALID_KEY_DATA, d.Run(null));
			var other = new TElXMLKeyInfoRSAData(true);
			var p = (RsaPrivateCrtKeyParameters)NewRsa().Private;
			byte[] der = new RsaPrivateKeyStructure(p.Modulus, p.PublicExponent, p.Exponent, p.P, p.Q, p.DP, p.DQ, p.QInv).GetEncoded();
			other.RSAKeyMaterial.LoadSecret(der, 0, der.Length);
			d.KeyEncryptionKeyData = other;
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_INVALID_KEK, d.Run(null));
			d.EncryptedData.EncryptedKey.EncryptionMethod.DigestMethod = "urn:no-such-digest";
			d.KeyEncryptionKeyData = RsaData();
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_UNSUPPORTED_HASH_ALGORITHM, d.Run(null));
			d.KeyEncryptionKeyData = null;
			d.KeyData = e.KeyData;
			Assert.Equal(0, d.Run(null));
			Assert.Equal(Plain, d.DecryptedData);
		}

		[Fact]
		public void OaepDigestAndLabelTravelInTheEncryptionMethod()
		{
			var e = NewEnc(1, Rnd(32));
			e.EncryptKey = true;
			e.KeyTransportMethod = 1;
			var kek = RsaData();
			kek.RSAKeyMaterial.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_SHA256;
			kek.RSAKeyMaterial.StrLabel = "label";
			e.KeyEncryptionKeyData = kek;
			e.Run(Plain);
			Assert.Equal("http://www.w3.org/2001/04/xmlenc#sha256", e.EncryptedData.EncryptedKey.EncryptionMethod.DigestMethod);
			var d = new Dec { KeyEncryptionKeyData = RsaData() };
			d.Load(e.SaveToDocument());
			Assert.Equal(0, d.Run(null));
			Assert.Equal(Plain, d.DecryptedData);
			kek.RSAKeyMaterial.HashAlgorithm = SBConstants.__Global.SB_ALGORITHM_DGST_RIPEMD160;
			Assert.Throws<EElXMLEncryptionError>(() => e.Run(Plain));
		}

		[Fact]
		public void CertificateCarriesTheKeyEncryptionKey()
		{
			var e = NewEnc(1, Rnd(16));
			e.EncryptKey = true;
			e.KeyEncryptionKeyData = new TElXMLKeyInfoX509Data(true) { Certificate = PkiFixture.El(PkiFixture.Leaf) };
			e.Run(Plain);
			EncryptedData ed = NetData(e, out XmlDocument x);
			var ek = new EncryptedKey();
			ek.LoadXml((XmlElement)x.GetElementsByTagName("EncryptedKey", EncryptedXml.XmlEncNamespaceUrl)[0]);
			KeyInfoX509Data xd = null;
			foreach (object c in ek.KeyInfo)
				xd = c as KeyInfoX509Data ?? xd;
			Assert.Equal(PkiFixture.Leaf.GetEncoded(), ((System.Security.Cryptography.X509Certificates.X509Certificate)xd.Certificates[0]).GetRawCertData());
			byte[] key = EncryptedXml.DecryptKey(ek.CipherData.CipherValue, NetRsa(PkiFixture.LeafKey), false);
			Assert.Equal(Plain, new EncryptedXml().DecryptData(ed, NetAlg(1, key)));

			var d = new Dec { KeyEncryptionKeyData = e.KeyEncryptionKeyData };
			d.Load(LibDoc(x.OuterXml));
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_KEK_INVALID_KEY_DATA, d.Run(null));
			var cert = PkiFixture.El(PkiFixture.Leaf);
			byte[] sk = PkiFixture.Pkcs8(PkiFixture.LeafKey.Private);
			cert.LoadKeyFromBuffer(sk, 0, sk.Length);
			d.KeyEncryptionKeyData = new TElXMLKeyInfoX509Data(true) { Certificate = cert };
			Assert.Equal(0, d.Run(null));
			Assert.Equal(Plain, d.DecryptedData);
		}

		[Fact]
		public void StorageGivesTheFirstCertificateWithAPrivateKey()
		{
			var e = NewEnc(1, Rnd(16));
			e.EncryptKey = true;
			e.KeyEncryptionKeyData = new TElXMLKeyInfoX509Data(true) { Certificate = PkiFixture.El(PkiFixture.Ca) };
			e.Run(Plain);
			var ca = PkiFixture.El(PkiFixture.Ca);
			byte[] sk = PkiFixture.Pkcs8(PkiFixture.CaKey.Private);
			ca.LoadKeyFromBuffer(sk, 0, sk.Length);
			var storage = new SBCustomCertStorage.TElMemoryCertStorage(null);
			storage.Add(PkiFixture.El(PkiFixture.Leaf), false);
			storage.Add(ca, true);
			var d = new Dec { KeyEncryptionKeyData = new TElXMLKeyInfoX509Data(true) { CertStorage = storage } };
			d.Load(e.SaveToDocument());
			Assert.Equal(0, d.Run(null));
			Assert.Equal(Plain, d.DecryptedData);
		}

		[Fact]
		public void CipherReferenceValueIsDecrypted()
		{
			byte[] key = Rnd(16);
			var ed = new EncryptedData
			{
				EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES128Url),
				CipherData = new CipherData(new CipherReference("http://example.org/cipher"))
			};
			ed.CipherData.CipherReference.AddTransform(new XmlDsigBase64Transform());
			var d = new Dec { KeyData = Sym(key) };
			d.Load(LibDoc(ed.GetXml().OuterXml));
			Assert.Equal(1, d.EncryptedData.CipherData.CipherReference.TransformChain.Count);
			var x = new XmlDocument();
			x.LoadXml(d.EncryptedData.SaveToXML(new TElXMLDOMDocument()).OuterXML);
			var back = new EncryptedData();
			back.LoadXml(x.DocumentElement);
			Assert.IsType<XmlDsigBase64Transform>(back.CipherData.CipherReference.TransformChain[0]);
			d.EncryptedData.CipherData.CipherReference.CipherValue = new EncryptedXml().EncryptData(Plain, NetAlg(1, key));
			Assert.Equal(0, d.Run(null));
			Assert.Equal(Plain, d.DecryptedData);
		}

		[Theory]
		[InlineData("<EncryptedData xmlns='http://www.w3.org/2001/04/xmlenc#'><CipherData><CipherValue>AA==</CipherValue></CipherData></EncryptedData>")]
		[InlineData("<EncryptedData xmlns='http://www.w3.org/2001/04/xmlenc#'><EncryptionMethod Algorithm='urn:x'/></EncryptedData>")]
		[InlineData("<EncryptedData xmlns='http://www.w3.org/2001/04/xmlenc#'><EncryptionMethod Algorithm='http://www.w3.org/2001/04/xmlenc#aes128-cbc'/>"
			+ "<KeyInfo xmlns='http://www.w3.org/2000/09/xmldsig#'><EncryptedKey xmlns='http://www.w3.org/2001/04/xmlenc#'><EncryptionMethod Algorithm='urn:x'/></EncryptedKey></KeyInfo></EncryptedData>")]
		[InlineData("<other/>")]
		public void LoadRejectsWhatItCannotDecrypt(string Xml)
		{
			Assert.ThrowsAny<EElXMLError>(() => new TElXMLDecryptor().Load(LibDoc(Xml)));
		}

		[Fact]
		public void EncryptedKeyIsFoundByRetrievalMethod()
		{
			byte[] cek = Rnd(32), kek = Rnd(32);
			var ek = new EncryptedKey
			{
				Id = "ek1",
				Recipient = "bob",
				CarriedKeyName = "cek",
				EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256KeyWrapUrl),
				CipherData = new CipherData(EncryptedXml.EncryptKey(cek, NetAlg(1, kek)))
			};
			var ed = new EncryptedData
			{
				EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncAES256Url),
				CipherData = new CipherData(new EncryptedXml().EncryptData(Plain, NetAlg(1, cek)))
			};
			ed.KeyInfo.AddClause(new KeyInfoRetrievalMethod("#ek1", EncryptedXml.XmlEncNamespaceUrl + "EncryptedKey"));
			TElXMLDOMDocument doc = LibDoc("<r>" + ek.GetXml().OuterXml + ed.GetXml().OuterXml + "</r>");
			var d = new Dec { KeyEncryptionKeyData = Sym(kek) };
			d.Load((TElXMLDOMElement)doc.DocumentElement.LastChild);
			Assert.True(d.EncryptKey);
			Assert.Equal("bob", d.EncryptedData.EncryptedKey.Recipient);
			Assert.Equal("cek", d.EncryptedData.EncryptedKey.CarriedKeyName);
			Assert.Equal(0, d.Run(null));
			Assert.Equal(Plain, d.DecryptedData);
		}

		[Fact]
		public void ModelSavesAndLoadsEveryPart()
		{
			var ed = new TElXMLEncryptedData { ID = "d1", MimeType = "text/plain", Encoding = "urn:enc" };
			ed.EncryptionMethod.Algorithm = EncryptedXml.XmlEncAES128Url;
			ed.EncryptionMethod.KeySize = 128;
			ed.CipherData.CipherReference.URI = "http://example.org/data";
			ed.KeyInfo.KeyName = "k";
			ed.EncryptedKey.Recipient = "bob";
			ed.EncryptedKey.CarriedKeyName = "ck";
			ed.EncryptedKey.EncryptionMethod.Algorithm = EncryptedXml.XmlEncRSAOAEPUrl;
			ed.EncryptedKey.EncryptionMethod.OAEPparams = new byte[] { 1, 2 };
			ed.EncryptedKey.EncryptionMethod.DigestMethod = SignedXml.XmlDsigSHA1Url;
			ed.EncryptedKey.CipherData.CipherValue = new byte[] { 9, 8, 7 };
			var doc = new TElXMLDOMDocument();
			var pel = doc.CreateElementNS(EncryptedXml.XmlEncNamespaceUrl, "EncryptionProperty");
			pel["Id"] = "p1";
			ed.EncryptionProperties.Add(new TElXMLProperty { ID = "p1", PropertyNode = pel });
			doc.AppendChild(ed.SaveToXML(doc));
			string xml = doc.DocumentElement.OuterXML;

			var x = new XmlDocument();
			x.LoadXml(xml);
			var net = new EncryptedData();
			net.LoadXml(x.DocumentElement);
			Assert.Equal("d1", net.Id);
			Assert.Equal("text/plain", net.MimeType);
			Assert.Equal(128, net.EncryptionMethod.KeySize);
			Assert.Equal("http://example.org/data", net.CipherData.CipherReference.Uri);
			Assert.Equal(1, net.EncryptionProperties.Count);
			var nek = new EncryptedKey();
			nek.LoadXml((XmlElement)x.GetElementsByTagName("EncryptedKey", EncryptedXml.XmlEncNamespaceUrl)[0]);
			Assert.Equal("bob", nek.Recipient);
			Assert.Equal("ck", nek.CarriedKeyName);
			Assert.Equal(new byte[] { 9, 8, 7 }, nek.CipherData.CipherValue);

			var back = new TElXMLEncryptedData();
			back.LoadFromXML(LibDoc(xml).DocumentElement);
			Assert.Equal("urn:enc", back.Encoding);
			Assert.Equal("k", back.KeyInfo.KeyName);
			Assert.Equal(0, back.KeyInfo.Count);
			Assert.Equal("http://example.org/data", back.CipherData.CipherReference.URI);
			Assert.Equal(1, back.EncryptionProperties.Count);
			Assert.Equal(new byte[] { 1, 2 }, back.EncryptedKey.EncryptionMethod.OAEPparams);
			Assert.Equal(SignedXml.XmlDsigSHA1Url, back.EncryptedKey.EncryptionMethod.DigestMethod);
			Assert.Equal(xml, back.SaveToXML(new TElXMLDOMDocument()).OuterXML);
			Assert.Throws<EElXMLEncryptionError>(() => new TElXMLCipherData().SaveToXML(doc));
		}

		[Fact]
		public void FormattedSaveKeepsTheEncryptedKey()
		{
			var e = NewEnc(1, Rnd(16));
			e.EncryptKey = true;
			e.KeyEncryptionType = 1;
			e.KeyWrapMethod = 1;
			e.KeyEncryptionKeyData = Sym(Rnd(16));
			e.Run(Plain);
			int calls = 0;
			e.OnFormatElement += (object s, TElXMLDOMElement el, int l, string p, ref string a, ref string b) => { calls++; a = "\n"; };
			TElXMLDOMElement root = e.SaveToDocument().DocumentElement;
			Assert.True(calls > 0);
			var d = new Dec { KeyEncryptionKeyData = e.KeyEncryptionKeyData };
			d.Load(root);
			Assert.True(d.EncryptKey);
			Assert.Equal(0, d.Run(null));
			Assert.Equal(Plain, d.DecryptedData);
		}

		static TElXMLDOMDocument WithEncryptedPart(out byte[] Key)
		{
			Key = Rnd(16);
			var e = NewEnc(1, Key, 0);
			e.Run(Encoding.UTF8.GetBytes("<card>1</card>"));
			e.EncryptedData.ID = "e1";
			TElXMLDOMDocument doc = LibDoc("<root><a>x</a></root>");
			doc.DocumentElement.AppendChild(e.Save(doc));
			return doc;
		}

		[Fact]
		public void DecryptionTransformStopsAtTheLicenceCheck()
		{
			TElXMLDOMDocument doc = WithEncryptedPart(out byte[] key);
			var t = new TElXMLDecryptionTransform { KeyData = Sym(key) };
			Assert.Throws<EElLicenseError>(() => t.TransformData(doc.DocumentElement, null));
			var b = new TElXMLBinaryDecryptionTransform { KeyData = Sym(key) };
			Assert.Throws<EElLicenseError>(() => b.TransformData(doc.DocumentElement, null));
		}

		[Fact]
		public void DecryptionTransformBranches()
		{
			TElXMLDOMDocument doc = WithEncryptedPart(out _);
			var t = new TElXMLDecryptionTransform();
			Assert.Throws<EElXMLTransformError>(() => t.TransformData(doc.DocumentElement, null));
			Assert.Throws<EElXMLTransformError>(() => t.TransformData(Plain));
			int asked = 0;
			t.OnKeyData += (object s, TElXMLDOMElement el, TElXMLDecryptor dc, int err, ref TElXMLKeyInfoData k) => { asked = err; return false; };
			Assert.Throws<EElXMLTransformError>(() => t.TransformData(doc.DocumentElement, null));
			Assert.Equal(SBXMLEnc.__Global.SB_XML_ENC_ERROR_UNKNOWN, asked);

			t.Add("", "#e1");
			Assert.Equal(4, t.TransformData(doc.DocumentElement, null));
			string kept = ((TElXMLDOMElement)t.TransformedNodes[0]).OuterXML;
			Assert.StartsWith("<root><a>x</a><EncryptedData", kept);
			Assert.Contains("Id=\"e1\"", kept);
			var d2 = new TElXMLDOMDocument();
			var saved = t.SaveToXML(d2);
			var t2 = new TElXMLDecryptionTransform();
			t2.LoadFromXML(saved);
			Assert.Equal("#e1", t2[0].URI);
			Assert.Throws<EElXMLTransformError>(() => t2.Delete(1));
		}
	}
}
