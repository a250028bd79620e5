using System;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using SBPGPExceptions;
using SBPGPKeys;
using SBPGPStreams;
using Xunit;

public class PgpStreamTests
{
	const string KeyPass = "key pass", Pass = "secret";
	static readonly byte[] Data = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
	/// <summary>
	/// A second ring provides a key that the data was never encrypted to.
	/// </summary>
	static readonly PgpSecretKeyRing Ring = MakeRing(), OtherRing = MakeRing();

	static PgpSecretKeyRing MakeRing(bool unprotected = false)
	{
		var kpg = GeneratorUtilities.GetKeyPairGenerator("RSA");
		kpg.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), new SecureRandom(), 1024, 12));
		var kp = new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, kpg.GenerateKeyPair(), DateTime.UtcNow);
		// An unprotected ring uses the Null cipher with an empty passphrase, so the secret key
		// opens without any prompt.
		return new PgpKeyRingGenerator(PgpSignature.PositiveCertification, kp, "t", unprotected ? SymmetricKeyAlgorithmTag.Null : SymmetricKeyAlgorithmTag.Aes128,
			unprotected ? new char[0] : KeyPass.ToCharArray(), true, null, null, new SecureRandom()).GenerateSecretKeyRing();
	}

	static TElPGPKeyring Keyring(PgpSecretKeyRing ring, bool secret)
	{
		var k = new TElPGPKeyring();
		// The public ring is rebuilt from the primary key alone. Only one of the two streams is
		// loaded, so a keyring holds either public or secret keys.
		var pub = new PgpPublicKeyRing(ring.GetPublicKey().GetEncoded());
		k.Load(secret ? null : new MemoryStream(pub.GetEncoded()), secret ? new MemoryStream(ring.GetEncoded()) : null);
		return k;
	}

	static byte[] Literal()
	{
		var m = new MemoryStream();
		using (var o = new PgpLiteralDataGenerator().Open(m, PgpLiteralData.Binary, "data.bin", Data.Length, DateTime.UtcNow))
			o.Write(Data, 0, Data.Length);
		return m.ToArray();
	}

	/// <summary>Drives a stream: input in 1000-byte blocks, until OnFinish.</summary>
	static byte[] Run(TElPGPStream s, byte[] input)
	{
		var inp = new MemoryStream(input);
		var outp = new MemoryStream();
		bool done = false;
		s.InputFunc = (ref byte[] b, int max, ref bool last) =>
		{
			// Feeds at most 1000 bytes per call. last turns true on the call that drains the
			// input, so 20000 bytes arrive over 20 calls.
			int n = inp.Read(b, 0, Math.Min(max, 1000));
			last = inp.Position == inp.Length;
			return n;
		};
		s.OutputFunc = (b, i, n) => outp.Write(b, i, n);
		s.OnFinish += _ => done = true;
		s.Init();
		// The 1000-call cap stops a stream that never finishes from hanging the test; the Assert
		// below then fails instead.
		for (int k = 0; !done && k < 1000; k++)
			s.DataAvailable();
		Assert.True(done);
		return outp.ToArray();
	}

	static byte[] Encrypt(TElPGPKeyring keyring, string pass, bool integrity)
	{
		var e = new TElPGPEncryptingStream { Keyring = keyring, IntegrityProtected = integrity };
		if (pass != null)
			e.Passphrases.Add(pass);
		return Run(e, Literal());
	}

	static byte[] Decrypt(byte[] enc, TElPGPKeyring keyring, string pass, string keyPass, out string name)
	{
		var d = new TElPGPDecryptingStream { Keyring = keyring };
		int asked = 0;
		// Both handlers share one counter, so only the first prompt of either kind is answered and
		// every later one is cancelled. A wrong passphrase therefore ends in an exception rather
		// than repeated prompting.
		d.OnPassphrase += (object s, ref string p, ref bool cancel) => { if (asked++ == 0) p = pass; else cancel = true; };
		d.OnKeyPassphrase += (object s, TElPGPCustomSecretKey k, ref string p, ref bool cancel) => { if (asked++ == 0) p = keyPass; else cancel = true; };
		var u = new TElPGPUnenvelopingStream();
		// The decrypting stream yields the literal packet; the unenveloping stream strips it and
		// reports the file name.
		byte[] plain = Run(u, Run(d, enc));
		name = u.Filename;
		return plain;
	}

	static byte[] BcDecrypt(byte[] enc, bool byKey, out string name)
	{
		var list = (PgpEncryptedDataList)new PgpObjectFactory(enc).NextPgpObject();
		// Picks the key packet or the passphrase packet, because data encrypted to both carries
		// one of each.
		PgpEncryptedData ed = list.GetEncryptedDataObjects().Cast<PgpEncryptedData>().First(x => (x is PgpPublicKeyEncryptedData) == byKey);
		Stream clear = byKey ? ((PgpPublicKeyEncryptedData)ed).GetDataStream(Ring.GetSecretKey().ExtractPrivateKeyUtf8(KeyPass.ToCharArray()))
			: ((PgpPbeEncryptedData)ed).GetDataStreamUtf8(Pass.ToCharArray());
		var lit = (PgpLiteralData)new PgpObjectFactory(clear).NextPgpObject();
		var m = new MemoryStream();
		lit.GetInputStream().CopyTo(m);
		// Verify is only meaningful, and only called, when the data carries an MDC.
		Assert.True(!ed.IsIntegrityProtected() || ed.Verify());
		name = lit.FileName;
		return m.ToArray();
	}

	static byte[] BcEncrypt(bool byKey, bool integrity)
	{
		var gen = new PgpEncryptedDataGenerator(SymmetricKeyAlgorithmTag.Aes256, integrity, new SecureRandom());
		if (byKey)
			gen.AddMethod(Ring.GetPublicKey());
		else
			// the hash tag is taken from a signature: the library's Org folder declares a type of the same name
			gen.AddMethodUtf8(Pass.ToCharArray(), Ring.GetPublicKey().GetSignatures().Cast<PgpSignature>().First().HashAlgorithm);
		var m = new MemoryStream();
		byte[] lit = Literal();
		// The 4096-byte buffer makes the generator write partial-length packets, which the reading
		// stream must also handle.
		using (var o = gen.Open(m, new byte[4096]))
			o.Write(lit, 0, lit.Length);
		return m.ToArray();
	}

	[Theory]
	[InlineData(true, true)]
	[InlineData(false, true)]
	[InlineData(false, false)]
	[InlineData(true, false)]
	public void EncryptedDataComesBackThroughDecryptingAndUnenvelopingStreamsAndBouncyCastle(bool byKey, bool integrity)
	{
		byte[] enc = Encrypt(byKey ? Keyring(Ring, false) : null, byKey ? null : Pass, integrity);
		string name;
		Assert.Equal(Data, Decrypt(enc, Keyring(Ring, true), Pass, KeyPass, out name));
		Assert.Equal("data.bin", name);
		Assert.Equal(Data, BcDecrypt(enc, byKey, out name));
		Assert.Equal("data.bin", name);
	}

	[Theory]
	[InlineData(true, true)]
	[InlineData(false, true)]
	[InlineData(false, false)]
	[InlineData(true, false)]
	public void BouncyCastleOutputDecrypts(bool byKey, bool integrity)
	{
		string name;
		Assert.Equal(Data, Decrypt(BcEncrypt(byKey, integrity), Keyring(Ring, true), Pass, KeyPass, out name));
		Assert.Equal("data.bin", name);
	}

	[Fact]
	public void PassphraseAndKeyTogetherEachOpenTheData()
	{
		byte[] enc = Encrypt(Keyring(Ring, false), Pass, true);
		string name;
		// No keyring is passed, so only the passphrase path can open the data here.
		Assert.Equal(Data, Decrypt(enc, null, Pass, null, out name));
		Assert.Equal(Data, BcDecrypt(enc, true, out name));
		Assert.Equal(Data, BcDecrypt(enc, false, out name));
	}

	[Fact]
	public void WrongPassphraseKeyOrKeyPassphraseFails()
	{
		string name;
		const string msg = "No appropriate OpenPGP secret key for decryption found";
		byte[] byPass = Encrypt(null, Pass, true), byKey = Encrypt(Keyring(Ring, false), null, true);
		Assert.Equal(msg, Assert.Throws<EElPGPDecryptionStreamException>(() => Decrypt(byPass, null, "wrong", null, out name)).Message);
		Assert.Equal(msg, Assert.Throws<EElPGPDecryptionStreamException>(() => Decrypt(byKey, Keyring(OtherRing, true), null, KeyPass, out name)).Message);
		Assert.Equal(msg, Assert.Throws<EElPGPDecryptionStreamException>(() => Decrypt(byKey, Keyring(Ring, true), null, "wrong", out name)).Message);
		// with no passphrase handler the empty passphrase is tried once, and the call ends
		Assert.Equal(msg, Assert.Throws<EElPGPDecryptionStreamException>(() => Run(new TElPGPDecryptingStream(), byPass)).Message);
		// an unprotected key whose session key does not decrypt is tried once
		PgpSecretKeyRing open = MakeRing(true);
		byKey = Encrypt(Keyring(open, false), null, true);
		// Byte 20 lies inside the RSA-encrypted session key MPI, so the private-key operation
		// yields an unusable session key.
		byKey[20] ^= 1;
		// The 60-second wait turns a retry loop on the unprotected key into a test failure instead
		// of a hang.
		var run = System.Threading.Tasks.Task.Run(() => Assert.Throws<EElPGPDecryptionStreamException>(() => Decrypt(byKey, Keyring(open, true), null, null, out name)));
		Assert.True(run.Wait(60000));
		Assert.Equal(msg, run.Result.Message);
	}

	[Fact]
	public void TamperedProtectedDataFailsIntegrityCheck()
	{
		byte[] enc = Encrypt(null, Pass, true);
		// Flipping a byte this close to the end corrupts the MDC hash but leaves the literal data
		// intact, so only the integrity check can catch it.
		enc[enc.Length - 5] ^= 1;
		string name;
		Assert.Throws<EElPGPIntegrityViolationException>(() => Decrypt(enc, null, Pass, null, out name));
	}

	[Fact]
	public void EncryptingWithoutKeyOrPassphraseFails()
	{
		Assert.Throws<EElPGPEncryptionStreamException>(() => Encrypt(null, null, false));
	}

	[Fact]
	public void OldFormatPacketsRoundTrip()
	{
		var e = new TElPGPEncryptingStream { UseOldPackets = true };
		e.Passphrases.Add(Pass);
		byte[] enc = Run(e, Literal());
		// 0x8C is an old-format header for tag 3, a passphrase session key packet, with a one-byte
		// length.
		Assert.Equal(0x8C, enc[0]);
		string name;
		Assert.Equal(Data, Decrypt(enc, null, Pass, null, out name));
		Assert.Equal(Data, BcDecrypt(enc, false, out name));
	}

	[Theory]
	[InlineData(true, false, 3)]   // old packets with MDC: tag 18 keeps a new-format header
	[InlineData(false, true, 9)]   // key plus passphrase: the passphrase packet names CAST5, not AES-256
	public void OldPacketsWithMdcAndKeyPlusPassphraseReadBack(bool old, bool withKey, int algorithm)
	{
		var e = new TElPGPEncryptingStream { UseOldPackets = old, IntegrityProtected = true, Algorithm = algorithm, Keyring = withKey ? Keyring(Ring, false) : null };
		e.Passphrases.Add(Pass);
		string name;
		Assert.Equal(Data, Decrypt(Run(e, Literal()), null, Pass, null, out name));
	}

	[Fact]
	public void DataWithoutSessionKeyPacketUsesIdeaKeyFromMd5OfPassphrase()
	{
		byte[] key = System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(Pass));
		SBSymmetricCrypto.TElSymmetricCrypto c = null;
		// Without a session key packet, the key is MD5 of the passphrase and the cipher is
		// algorithm 1 (IDEA), starting from a zero IV.
		SBPGPUtils.__Global.SymmetricInitialize(1, ref c, key, new byte[8]);
		// 8 prefix bytes followed by a repeat of the last two; the reader uses that repeat to
		// check the key.
		byte[] prefix = { 1, 2, 3, 4, 5, 6, 7, 8, 7, 8 }, ct = new byte[10], lit = Literal(), body = new byte[lit.Length];
		int n = 10, m = lit.Length;
		c.Encrypt(prefix, 0, 10, ref ct, 0, ref n);
		// OpenPGP CFB resynchronises: the body's IV is ciphertext bytes 2 to 9 of the encrypted
		// prefix.
		c.KeyMaterial.IV = ct.Skip(2).ToArray();
		c.InitializeEncryption();
		c.EncryptUpdate(lit, 0, lit.Length, ref body, 0, ref m);
		// Tag 9 is a symmetrically encrypted data packet without MDC; its length covers the
		// 10-byte prefix plus the body.
		byte[] enc = SBPGPEntities.__Global.PacketHeader(9, 10 + m, false).Concat(ct).Concat(body).ToArray();
		string name;
		Assert.Equal(Data, Decrypt(enc, null, Pass, null, out name));
	}

	[Fact]
	public void KeysExportTheirKeyMaterialAndSecretPartOnlyWhenUnlocked()
	{
		var k = Keyring(Ring, true);
		TElPGPCustomSecretKey sk = null;
		Assert.Equal(1, k.FindSecretKeyByID(k[0].KeyID(), ref sk, 0));
		var pub = (SBPublicKeyCrypto.TElRSAKeyMaterial)k[0].ExportKeyMaterial();
		Assert.Equal(((RsaKeyParameters)Ring.GetPublicKey().GetKey()).Modulus.ToByteArrayUnsigned(), pub.PublicModulus);
		Assert.False(pub.SecretKey);
		// Secret material cannot be exported before the key's passphrase is set.
		Assert.Throws<EElPGPInvalidPassphraseException>(() => sk.ExportKeyMaterial(false));
		sk.Passphrase = KeyPass;
		Assert.True(sk.ExportKeyMaterial(false).SecretKey);
		Assert.Same(sk, k[0].SecretKey);
	}

	[Fact]
	public void UnenvelopingStreamReportsTimestamp()
	{
		var u = new TElPGPUnenvelopingStream();
		Assert.Equal(Data, Run(u, Literal()));
		Assert.True(Math.Abs((DateTime.UtcNow - u.Timestamp).TotalMinutes) < 5);
	}

	[Fact]
	public void ElGamalSubkeyRoundTrip()
	{
		var pg = new Org.BouncyCastle.Crypto.Generators.ElGamalParametersGenerator();
		// 384-bit ElGamal parameters keep generation fast; size is not what this test checks.
		pg.Init(384, 20, new SecureRandom());
		var eg = GeneratorUtilities.GetKeyPairGenerator("ELGAMAL");
		eg.Init(new ElGamalKeyGenerationParameters(new SecureRandom(), pg.GenerateParameters()));
		var kpg = GeneratorUtilities.GetKeyPairGenerator("RSA");
		kpg.Init(new RsaKeyGenerationParameters(BigInteger.ValueOf(65537), new SecureRandom(), 1024, 12));
		var gen = new PgpKeyRingGenerator(PgpSignature.PositiveCertification, new PgpKeyPair(PublicKeyAlgorithmTag.RsaGeneral, kpg.GenerateKeyPair(), DateTime.UtcNow),
			"e", SymmetricKeyAlgorithmTag.Aes128, KeyPass.ToCharArray(), true, null, null, new SecureRandom());
		gen.AddSubKey(new PgpKeyPair(PublicKeyAlgorithmTag.ElGamalEncrypt, eg.GenerateKeyPair(), DateTime.UtcNow));
		var ring = gen.GenerateSecretKeyRing();
		var pub = new TElPGPKeyring();
		pub.Load(new MemoryStream(gen.GeneratePublicKeyRing().GetEncoded()), null);
		// Disabling the primary key forces encryption to the ElGamal subkey, as the key ID check
		// below confirms.
		pub[0].Enabled = false;
		byte[] enc = Encrypt(pub, null, true);
		string name;
		Assert.Equal(Data, Decrypt(enc, Keyring(ring, true), null, KeyPass, out name));
		var list = (PgpEncryptedDataList)new PgpObjectFactory(enc).NextPgpObject();
		var ed = (PgpPublicKeyEncryptedData)list[0];
		Assert.Equal(ring.GetSecretKeys().Cast<PgpSecretKey>().Last().KeyId, ed.KeyId);
		var lit = (PgpLiteralData)new PgpObjectFactory(ed.GetDataStream(ring.GetSecretKey(ed.KeyId).ExtractPrivateKeyUtf8(KeyPass.ToCharArray()))).NextPgpObject();
		var m = new MemoryStream();
		lit.GetInputStream().CopyTo(m);
		Assert.Equal(Data, m.ToArray());
	}
}
