using System;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using SBCryptoProv;
using SBUtils;
using C = SBConstants.__Global;

namespace SBPublicKeyCrypto
{
	[ComVisible(true)]
	public enum TSBPublicKeyVerificationResult
	{
		pkvrSuccess,
		pkvrInvalidSignature,
		pkvrKeyNotFound
	}

	[ComVisible(true)]
	public enum TSBPublicKeyCryptoEncoding
	{
		pkeBinary
	}

	[ComVisible(true)]
	public enum TSBRSAPublicKeyCryptoType
	{
		rsapktPKCS1,
		rsapktOAEP
	}

	/// <summary>
	/// Signs, verifies, encrypts and decrypts with a key material. The output calls report the
	/// needed size in the out count when the buffer is too short; the result for the same input is
	/// kept so that the sizing call and the writing call agree.
	/// </summary>
	[ComVisible(true)]
	public abstract class TElPublicKeyCrypto : TSBDisposableBase
	{
		protected TElPublicKeyMaterial FKeyMaterial;
		protected TElCustomCryptoProviderManager FCryptoProviderManager;
		protected TElCustomCryptoProvider FCryptoProvider;
		private byte[] FLastInput;
		private byte[] FLastOutput;
		private string FLastKey;

		protected TElPublicKeyCrypto(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			FCryptoProviderManager = Manager;
			FCryptoProvider = Prov;
			InputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			OutputEncoding = TSBPublicKeyCryptoEncoding.pkeBinary;
			// SHA-1 is only the default; the algorithm-specific constructors overwrite it.
			HashAlgorithm = C.SB_ALGORITHM_DGST_SHA1;
		}

		public virtual TElPublicKeyMaterial KeyMaterial
		{
			get { return FKeyMaterial; }
			set
			{
				if (value != null && !IsSupportedKey(value))
					throw new EElPublicKeyCryptoError("Unsupported key material");
				FKeyMaterial = value;
			}
		}

		public TSBPublicKeyCryptoEncoding InputEncoding { get; set; }

		public TSBPublicKeyCryptoEncoding OutputEncoding { get; set; }

		/// <summary>The input is already the digest computed with HashAlgorithm.</summary>
		public bool InputIsHash { get; set; }

		public int HashAlgorithm { get; set; }

		protected abstract bool IsSupportedKey(TElPublicKeyMaterial Key);

		/// <summary>The subclass settings a kept result depends on.</summary>
		protected virtual string Settings
		{
			get { return ""; }
		}

		protected abstract byte[] DoSign(byte[] Hash);

		protected abstract bool DoVerify(byte[] Hash, byte[] Signature);

		protected virtual byte[] DoEncrypt(byte[] Data)
		{
			throw new EElPublicKeyCryptoError("Encryption is not supported by this algorithm");
		}

		protected virtual byte[] DoDecrypt(byte[] Data)
		{
			throw new EElPublicKeyCryptoError("Decryption is not supported by this algorithm");
		}

		private byte[] Hashed(byte[] Data)
		{
			if (InputIsHash)
				return Data;
			using (SBHashFunction.TElHashFunction h = new SBHashFunction.TElHashFunction(HashAlgorithm, null, FCryptoProviderManager, FCryptoProvider))
			{
				h.Update(Data, 0, Data.Length);
				return h.Finish();
			}
		}

		private void Run(int Op, Func<byte[], byte[]> Fn, byte[] InBuffer, int InStartIndex, int InCount,
			ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
		{
			if (FKeyMaterial == null)
				throw new EElPublicKeyCryptoError("No key material");
			// Takes a private copy, so the kept input cannot be changed by the caller after the
			// call.
			byte[] input = SBUtils.__Global.Copy(InBuffer, InStartIndex, InCount);
			// A kept result is reused only when the operation, the key material's hash code and
			// Version, the hash settings and the subclass Settings all match.
			string key = Op + "/" + FKeyMaterial.GetHashCode() + "/" + FKeyMaterial.Version + "/" + HashAlgorithm + "/" + InputIsHash + "/" + Settings;
			// DSA, GOST and RSA encryption use fresh randomness. Without reuse, a sizing call and
			// the following writing call would yield different bytes, and possibly a different
			// length.
			byte[] output = key == FLastKey && SBUtils.__Global.CompareContent(FLastInput, input) ? FLastOutput : Fn(input);
			FLastKey = key;
			FLastInput = input;
			FLastOutput = output;
			// When OutBuffer is null or too short, nothing is written but OutCount still gives the
			// needed length. The caller can retry with that much room and receive the same bytes.
			int room = OutBuffer == null ? 0 : OutBuffer.Length - OutStartIndex;
			OutCount = output.Length;
			if (room >= output.Length)
				Array.Copy(output, 0, OutBuffer, OutStartIndex, output.Length);
		}

		public void SignDetached(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
		{
			// The data is hashed with HashAlgorithm first, unless InputIsHash says it already is a
			// digest.
			Run(1, d => DoSign(Hashed(d)), InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
		}

		public TSBPublicKeyVerificationResult VerifyDetached(byte[] InBuffer, int InStartIndex, int InCount,
			byte[] SigBuffer, int SigStartIndex, int SigCount)
		{
			// Verifying needs public key material. GOST 2001 material is accepted even without the
			// PublicKey flag.
			if (FKeyMaterial == null || !FKeyMaterial.PublicKey && !(FKeyMaterial is TElGOST2001KeyMaterial))
				return TSBPublicKeyVerificationResult.pkvrKeyNotFound;
			try
			{
				byte[] hash = Hashed(SBUtils.__Global.Copy(InBuffer, InStartIndex, InCount));
				return DoVerify(hash, SBUtils.__Global.Copy(SigBuffer, SigStartIndex, SigCount))
					? TSBPublicKeyVerificationResult.pkvrSuccess : TSBPublicKeyVerificationResult.pkvrInvalidSignature;
			}
			catch (EElPublicKeyCryptoError)
			{
				// The library's own errors, such as an unsupported hash in Prefixed, reach the
				// caller rather than turning into a bad-signature result.
				throw;
			}
			catch (Exception)
			{
				// Any other failure, such as a malformed or wrong-size signature rejected by the
				// engine, counts as an invalid signature.
				return TSBPublicKeyVerificationResult.pkvrInvalidSignature;
			}
		}

		public void Encrypt(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
		{
			Run(2, DoEncrypt, InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
		}

		public void Decrypt(byte[] InBuffer, int InStartIndex, int InCount, ref byte[] OutBuffer, int OutStartIndex, ref int OutCount)
		{
			Run(3, DoDecrypt, InBuffer, InStartIndex, InCount, ref OutBuffer, OutStartIndex, ref OutCount);
		}

		protected AsymmetricKeyParameter Secret
		{
			get
			{
				// Signing and decrypting need the secret part. Public-only material fails here
				// with EElPublicKeyCryptoError.
				if (FKeyMaterial.SecretParams == null)
					throw new EElPublicKeyCryptoError("No secret key");
				return FKeyMaterial.SecretParams;
			}
		}

		/// <summary>The BouncyCastle digest of an SB_ALGORITHM_DGST_* value.</summary>
		internal static IDigest CreateDigest(int Algorithm)
		{
			string oid = HashOID(Algorithm);
			if (oid == null)
				throw new EElPublicKeyCryptoError("Unsupported hash algorithm");
			// BouncyCastle resolves the digest by the OID string.
			return DigestUtilities.GetDigest(oid);
		}

		internal static string HashOID(int Algorithm)
		{
			switch (Algorithm)
			{
				case C.SB_ALGORITHM_DGST_SHA1: return "1.3.14.3.2.26";
				case C.SB_ALGORITHM_DGST_MD5: return "1.2.840.113549.2.5";
				case C.SB_ALGORITHM_DGST_MD2: return "1.2.840.113549.2.2";
				case C.SB_ALGORITHM_DGST_SHA224: return "2.16.840.1.101.3.4.2.4";
				case C.SB_ALGORITHM_DGST_SHA256: return "2.16.840.1.101.3.4.2.1";
				case C.SB_ALGORITHM_DGST_SHA384: return "2.16.840.1.101.3.4.2.2";
				case C.SB_ALGORITHM_DGST_SHA512: return "2.16.840.1.101.3.4.2.3";
				case C.SB_ALGORITHM_DGST_RIPEMD160: return "1.3.36.3.2.1";
				case C.SB_ALGORITHM_DGST_GOST_R3411_1994: return "1.2.643.2.2.9";
				default: return null;
			}
		}

		/// <summary>The hash of a signature algorithm identifier given to the constructors.</summary>
		internal static int HashOfAlgorithm(int Algorithm)
		{
			// This numbering differs from the OpenPGP ids used by HashToAlgorithm: here 2 is MD5,
			// there 1 is. Unlisted ids fall back to SHA-1.
			switch (Algorithm)
			{
				case 1: return C.SB_ALGORITHM_DGST_MD2;
				case 2: return C.SB_ALGORITHM_DGST_MD5;
				case 7: return C.SB_ALGORITHM_DGST_SHA224;
				case 8: return C.SB_ALGORITHM_DGST_SHA256;
				case 9: return C.SB_ALGORITHM_DGST_SHA384;
				case 10: return C.SB_ALGORITHM_DGST_SHA512;
				case 13: return C.SB_ALGORITHM_DGST_RIPEMD160;
				default: return C.SB_ALGORITHM_DGST_SHA1;
			}
		}
	}

	/// <summary>RSA: PKCS#1 v1.5 signatures (with the DigestInfo prefix when UseAlgorithmPrefix), PKCS#1 v1.5 and OAEP encryption.</summary>
	[ComVisible(true)]
	public class TElRSAPublicKeyCrypto : TElPublicKeyCrypto
	{
		public TElRSAPublicKeyCrypto(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			UseAlgorithmPrefix = true;
		}

		public TElRSAPublicKeyCrypto(int Algorithm, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : this(Manager, Prov)
		{
			HashAlgorithm = HashOfAlgorithm(Algorithm);
		}

		public TSBRSAPublicKeyCryptoType CryptoType { get; set; }

		public bool UseAlgorithmPrefix { get; set; }

		protected override string Settings
		{
			get
			{
				TElRSAKeyMaterial km = (TElRSAKeyMaterial)FKeyMaterial;
				// The OAEP label and digest, the padding type and the prefix flag are part of the
				// cache key, so changing any of them recomputes.
				return CryptoType + "/" + UseAlgorithmPrefix + "/" + km.HashAlgorithm + "/" + km.StrLabel;
			}
		}

		protected override bool IsSupportedKey(TElPublicKeyMaterial Key)
		{
			return Key is TElRSAKeyMaterial;
		}

		private byte[] Prefixed(byte[] Hash)
		{
			if (!UseAlgorithmPrefix)
				return Hash;
			string oid = HashOID(HashAlgorithm);
			if (oid == null)
				throw new EElPublicKeyCryptoError("Unsupported hash algorithm");
			// DER DigestInfo: SEQUENCE { AlgorithmIdentifier { OID, NULL }, OCTET STRING hash }.
			// PKCS#1 v1.5 signs this whole structure.
			return new DigestInfo(new AlgorithmIdentifier(new DerObjectIdentifier(oid), DerNull.Instance), Hash).GetEncoded(Asn1Encodable.Der);
		}

		protected override byte[] DoSign(byte[] Hash)
		{
			IAsymmetricBlockCipher c = new Pkcs1Encoding(new RsaBlindedEngine());
			c.Init(true, Secret);
			byte[] block = Prefixed(Hash);
			return c.ProcessBlock(block, 0, block.Length);
		}

		protected override bool DoVerify(byte[] Hash, byte[] Signature)
		{
			IAsymmetricBlockCipher c = new Pkcs1Encoding(new RsaBlindedEngine());
			c.Init(false, FKeyMaterial.PublicParams);
			// The whole block recovered with the public key must equal the expected block, so a
			// different prefix or hash algorithm fails.
			return SBUtils.__Global.CompareContent(c.ProcessBlock(Signature, 0, Signature.Length), Prefixed(Hash));
		}

		private IAsymmetricBlockCipher Cipher(bool ForEncryption)
		{
			TElRSAKeyMaterial km = (TElRSAKeyMaterial)FKeyMaterial;
			// The OAEP label is hashed with the key's HashAlgorithm, while MGF1 always uses SHA-1.
			// A null label counts as empty.
			IAsymmetricBlockCipher c = CryptoType == TSBRSAPublicKeyCryptoType.rsapktOAEP
				? (IAsymmetricBlockCipher)new OaepEncoding(new RsaBlindedEngine(), CreateDigest(km.HashAlgorithm), new Sha1Digest(),
					SBUtils.__Global.BytesOfString(km.StrLabel ?? ""))
				: new Pkcs1Encoding(new RsaBlindedEngine());
			// Encryption uses the public key with fresh randomness; decryption uses the secret
			// key.
			c.Init(ForEncryption, ForEncryption ? (ICipherParameters)new ParametersWithRandom(km.PublicParams, new SecureRandom()) : Secret);
			return c;
		}

		protected override byte[] DoEncrypt(byte[] Data)
		{
			if (FKeyMaterial.PublicParams == null)
				throw new EElPublicKeyCryptoError("No public key");
			return Cipher(true).ProcessBlock(Data, 0, Data.Length);
		}

		protected override byte[] DoDecrypt(byte[] Data)
		{
			try
			{
				return Cipher(false).ProcessBlock(Data, 0, Data.Length);
			}
			catch (InvalidCipherTextException e)
			{
				throw new EElPublicKeyCryptoError("Decryption failed: " + e.Message);
			}
		}
	}

	/// <summary>DSA: signatures are DER SEQUENCE { r, s }.</summary>
	[ComVisible(true)]
	public class TElDSAPublicKeyCrypto : TElPublicKeyCrypto
	{
		public TElDSAPublicKeyCrypto(int Algorithm, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			HashAlgorithm = HashOfAlgorithm(Algorithm);
		}

		protected override bool IsSupportedKey(TElPublicKeyMaterial Key)
		{
			return Key is TElDSAKeyMaterial;
		}

		protected override byte[] DoSign(byte[] Hash)
		{
			DsaSigner s = new DsaSigner();
			s.Init(true, new ParametersWithRandom(Secret, new SecureRandom()));
			BigInteger[] rs = s.GenerateSignature(Hash);
			// DER integers are signed, so an r or s with its top bit set gains a leading zero
			// byte. Signature length therefore varies.
			return new DerSequence(new DerInteger(rs[0]), new DerInteger(rs[1])).GetEncoded();
		}

		protected override bool DoVerify(byte[] Hash, byte[] Signature)
		{
			Asn1Sequence seq = Asn1Sequence.GetInstance(Asn1Object.FromByteArray(Signature));
			DsaSigner s = new DsaSigner();
			s.Init(false, FKeyMaterial.PublicParams);
			// Sequences of any other size fail. Input that is not ASN.1 throws, which
			// VerifyDetached reports as an invalid signature.
			return seq.Count == 2 && s.VerifySignature(Hash, DerInteger.GetInstance(seq[0]).Value, DerInteger.GetInstance(seq[1]).Value);
		}
	}

	/// <summary>GOST R 34.10 signatures: s then r, each as long as the group order, big-endian.</summary>
	[ComVisible(true)]
	public abstract class TElGOSTPublicKeyCrypto : TElPublicKeyCrypto
	{
		protected TElGOSTPublicKeyCrypto(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
			HashAlgorithm = C.SB_ALGORITHM_DGST_GOST_R3411_1994;
		}

		protected abstract IDsa Signer();

		protected abstract ICipherParameters VerifyKey { get; }

		/// <summary>
		/// Each half is fixed at 32 bytes, so signatures are always 64 bytes long.
		/// </summary>
		protected const int Half = 32;

		protected override byte[] DoSign(byte[] Hash)
		{
			IDsa s = Signer();
			s.Init(true, new ParametersWithRandom(Secret, new SecureRandom()));
			BigInteger[] rs = s.GenerateSignature(Hash);
			// s comes first, then r, each padded to 32 bytes.
			return SBUtils.__Global.SBConcatBuffers(Fixed(rs[1]), Fixed(rs[0]));
		}

		protected override bool DoVerify(byte[] Hash, byte[] Signature)
		{
			// Anything other than 64 bytes is rejected before the signer runs.
			if (Signature.Length != 2 * Half)
				return false;
			IDsa s = Signer();
			s.Init(false, VerifyKey);
			// Bytes 32..63 are r and bytes 0..31 are s. Each is read as an unsigned big-endian
			// value.
			return s.VerifySignature(Hash, new BigInteger(1, SBUtils.__Global.Copy(Signature, Half, Half)),
				new BigInteger(1, SBUtils.__Global.Copy(Signature, 0, Half)));
		}

		private static byte[] Fixed(BigInteger V)
		{
			// Left-pads with zeros to exactly Half bytes.
			return BigIntegers.AsUnsignedByteArray(Half, V);
		}
	}

	[ComVisible(true)]
	public class TElGOST2001PublicKeyCrypto : TElGOSTPublicKeyCrypto
	{
		public TElGOST2001PublicKeyCrypto(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
		}

		protected override bool IsSupportedKey(TElPublicKeyMaterial Key)
		{
			return Key is TElGOST2001KeyMaterial;
		}

		protected override IDsa Signer()
		{
			return new ECGost3410Signer();
		}

		protected override ICipherParameters VerifyKey
		{
			// GOST 2001 verifies with the EC public point from the key material, not PublicParams.
			get { return ((TElGOST2001KeyMaterial)FKeyMaterial).PublicEC; }
		}
	}

	[ComVisible(true)]
	public class TElGOST94PublicKeyCrypto : TElGOSTPublicKeyCrypto
	{
		public TElGOST94PublicKeyCrypto(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov) : base(Manager, Prov)
		{
		}

		protected override bool IsSupportedKey(TElPublicKeyMaterial Key)
		{
			return Key is TElGOST94KeyMaterial;
		}

		protected override IDsa Signer()
		{
			return new Gost3410Signer();
		}

		protected override ICipherParameters VerifyKey
		{
			get { return FKeyMaterial.PublicParams; }
		}
	}
}
