using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using SBHashFunction;
using SBSymmetricCrypto;
using Xunit;
using C = SBConstants.__Global;

namespace Security.Tests
{
	public class CryptoHashTests
	{
		static readonly byte[] Data = Encoding.ASCII.GetBytes("The quick brown fox jumps over the lazy dog");

		static byte[] Hash(int alg, byte[] data)
		{
			using (var h = new TElHashFunction(alg, null))
			{
				h.Update(data, 0, data.Length);
				return h.Finish();
			}
		}

		[Fact]
		public void DigestsAgreeWithDotNetAndVectors()
		{
			Assert.Equal(SHA1.Create().ComputeHash(Data), Hash(C.SB_ALGORITHM_DGST_SHA1, Data));
			Assert.Equal(SHA256.Create().ComputeHash(Data), Hash(C.SB_ALGORITHM_DGST_SHA256, Data));
			Assert.Equal(SHA512.Create().ComputeHash(Data), Hash(C.SB_ALGORITHM_DGST_SHA512, Data));
			Assert.Equal(MD5.Create().ComputeHash(Data), Hash(C.SB_ALGORITHM_DGST_MD5, Data));
			// System.Security.Cryptography has no SHA-224 to compare with, so the digest of "abc"
			// is fixed here.
			Assert.Equal("23097d223405d8228642a477bda255b32aadbce4bda0b3f7e36c9da7",
				BitConverter.ToString(Hash(C.SB_ALGORITHM_DGST_SHA224, Encoding.ASCII.GetBytes("abc"))).Replace("-", "").ToLower());
		}

		[Fact]
		public void CloneKeepsStateAndStreamReadsToEnd()
		{
			var h = new TElHashFunction(C.SB_ALGORITHM_DGST_SHA1, null, null, null);
			h.Update(Data, 0, 10);
			// The clone holds the state after 10 bytes. Both finish the same input by different
			// routes and must give the full SHA-1.
			TElHashFunction copy = h.Clone();
			h.Update(Data, 10, Data.Length - 10);
			// A count of 0 reads the stream to its end.
			copy.UpdateStream(new MemoryStream(Data, 10, Data.Length - 10), 0);
			byte[] expected = SHA1.Create().ComputeHash(Data);
			Assert.Equal(expected, h.Finish());
			Assert.Equal(expected, copy.Finish());
		}

		[Fact]
		public void HmacAgreesWithDotNet()
		{
			var key = new TElHMACKeyMaterial((SBCryptoProv.TElCustomCryptoProvider)null) { Key = Encoding.ASCII.GetBytes("secret") };
			var h = new TElHashFunction(C.SB_ALGORITHM_MAC_HMACSHA256, key, null, null);
			h.Update(Data, 0, Data.Length);
			Assert.Equal(new HMACSHA256(key.Key).ComputeHash(Data), h.Finish());
			// The cast picks the four-argument overload with null key material. That throws, as an
			// unknown algorithm number does.
			Assert.Throws<SBCryptoProv.EElCryptoProviderError>(() => new TElHashFunction(C.SB_ALGORITHM_MAC_HMACSHA256, (object)null, null, null));
			Assert.Throws<SBCryptoProv.EElCryptoProviderError>(() => new TElHashFunction(0x1234, null));
		}

		[Fact]
		public void HashOIDsMapToAlgorithms()
		{
			Assert.Equal(C.SB_ALGORITHM_DGST_SHA256, SBUtils.__Global.GetHashAlgorithmByOID(new byte[] { 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01 }));
			// An OID with no known hash gives SB_ALGORITHM_UNKNOWN, not an exception.
			Assert.Equal(C.SB_ALGORITHM_UNKNOWN, SBUtils.__Global.GetHashAlgorithmByOID(new byte[] { 0x2A, 0x03 }));
		}
	}

	public class CryptoSymmetricTests
	{
		/// <summary>
		/// Seeded, so runs repeat. Every check compares against .NET or BouncyCastle in the same
		/// run, so the exact bytes never matter.
		/// </summary>
		static byte[] Bytes(int n, int seed) { var b = new byte[n]; new Random(seed).NextBytes(b); return b; }

		static TElSymmetricCrypto Make(int alg, TSBSymmetricCryptoMode mode, byte[] key, byte[] iv)
		{
			var km = new TElSymmetricKeyMaterial(null, null) { Key = key };
			if (iv != null) km.IV = iv;
			return new TElSymmetricCrypto(alg, mode, null, null) { KeyMaterial = km };
		}

		[Fact]
		public void AesCbcPkcs5AgreesWithDotNetAndRoundTrips()
		{
			byte[] key = Bytes(32, 1), iv = Bytes(16, 2), plain = Bytes(37, 3);
			var c = Make(C.SB_ALGORITHM_CNT_AES256, TSBSymmetricCryptoMode.cmCBC, key, iv);
			c.Padding = TSBSymmetricCipherPadding.cpPKCS5;
			byte[] outBuf = new byte[0];
			int size = 0;
			// The first call, with an empty buffer, only reports the size: 37 bytes pad to 48,
			// three AES blocks.
			c.Encrypt(plain, 0, plain.Length, ref outBuf, 0, ref size);
			Assert.Equal(48, size);
			outBuf = new byte[size];
			c.Encrypt(plain, 0, plain.Length, ref outBuf, 0, ref size);
			var aes = Aes.Create();
			Assert.Equal(aes.CreateEncryptor(key, iv).TransformFinalBlock(plain, 0, plain.Length), outBuf);

			byte[] back = new byte[48];
			// size comes back as 37 once the padding is stripped.
			c.Decrypt(outBuf, 0, 48, ref back, 0, ref size);
			Assert.Equal(plain, SBUtils.__Global.Copy(back, 0, size));
			// a final plain byte of 0 is no valid pad count
			c.Padding = TSBSymmetricCipherPadding.cpNone;
			size = 16;
			c.Encrypt(new byte[16], 0, 16, ref outBuf, 0, ref size);
			c.Padding = TSBSymmetricCipherPadding.cpPKCS5;
			Assert.Throws<EElSymmetricCryptoError>(() => c.Decrypt(outBuf, 0, 16, ref back, 0, ref size));
		}

		[Fact]
		public void CbcWithoutIVMakesOneAnd3DesAgreesWithDotNet()
		{
			byte[] key = Bytes(24, 4), plain = Bytes(32, 5);
			// No IV is given, so encryption makes one of the block size: 8 bytes for 3DES.
			var c = Make(C.SB_ALGORITHM_CNT_3DES, TSBSymmetricCryptoMode.cmCBC, key, null);
			byte[] outBuf = new byte[32];
			int size = 32;
			c.Encrypt(plain, 0, 32, ref outBuf, 0, ref size);
			Assert.Equal(8, c.KeyMaterial.IV.Length);
			var des = TripleDES.Create();
			// .NET pads by default. The SB side wrote exactly 32 bytes, so padding is turned off
			// to match.
			des.Padding = PaddingMode.None;
			Assert.Equal(des.CreateEncryptor(key, c.KeyMaterial.IV).TransformFinalBlock(plain, 0, 32), outBuf);
		}

		[Fact]
		public void CfbStreamsInPiecesLikeBouncyCastle()
		{
			byte[] key = Bytes(16, 6), iv = Bytes(16, 7), plain = Bytes(50, 8);
			// 128-bit feedback makes BouncyCastle's CFB unit a full 16-byte AES block.
			int feedbackBits = 128;
			var c = Make(C.SB_ALGORITHM_CNT_AES128, TSBSymmetricCryptoMode.cmCFB, key, iv);
			byte[] enc = new byte[50];
			c.InitializeEncryption();
			// The 7 and 43 byte pieces split a block, so the position in the keystream must carry
			// over between the calls.
			int n = 7;
			c.EncryptUpdate(plain, 0, 7, ref enc, 0, ref n);
			int m = 43;
			byte[] rest = new byte[43];
			c.EncryptUpdate(plain, 7, 43, ref rest, 0, ref m);
			Array.Copy(rest, 0, enc, 7, 43);

			var bc = new CfbBlockCipher(new AesEngine(), feedbackBits);
			bc.Init(true, new ParametersWithIV(new KeyParameter(key), iv));
			int bs = feedbackBits / 8;
			// 50 bytes round up to 64 for ProcessBlock, which takes whole blocks only. The first
			// 50 output bytes depend only on the first 50 input bytes.
			byte[] padded = new byte[(50 + bs - 1) / bs * bs], expected = new byte[padded.Length];
			Array.Copy(plain, padded, 50);
			for (int i = 0; i < padded.Length; i += bs)
				bc.ProcessBlock(padded, i, expected, i);
			Assert.Equal(SBUtils.__Global.Copy(expected, 0, 50), enc);

			byte[] dec = new byte[50];
			int d = 50;
			// One Decrypt call must undo the encryption that was done in two pieces.
			c.Decrypt(enc, 0, 50, ref dec, 0, ref d);
			Assert.Equal(plain, dec);
		}

		[Fact]
		public void FactoryMakesRc4StreamCipher()
		{
			var f = new TElSymmetricCryptoFactory();
			TElSymmetricCrypto c = f.CreateInstance(C.SB_ALGORITHM_CNT_RC4, TSBSymmetricCryptoMode.cmDefault);
			Assert.True(c.IsStreamCipher);
			c.KeyMaterial = new TElSymmetricKeyMaterial(null, null) { Key = Encoding.ASCII.GetBytes("Key") };
			byte[] p = Encoding.ASCII.GetBytes("Plaintext"), o = new byte[9];
			int n = 9;
			c.Encrypt(p, 0, 9, ref o, 0, ref n);
			// .NET has no RC4 to compare with, so the expected bytes are fixed here.
			Assert.Equal("BBF316E8D940AF0AD3", BitConverter.ToString(o).Replace("-", ""));
			// An unknown algorithm gives null from the factory, where TElHashFunction throws.
			Assert.Null(f.CreateInstance(0x1234, TSBSymmetricCryptoMode.cmCBC));
		}
	}
}
