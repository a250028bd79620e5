using System;
using System.IO;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities;
using SBCryptoProv;
using C = SBConstants.__Global;

namespace SBHashFunction
{
	/// <summary>Secret key of a keyed hash (HMAC).</summary>
	[ComVisible(true)]
	public class TElHMACKeyMaterial : IDisposable
	{
		private byte[] FKey = new byte[0];

		public TElHMACKeyMaterial(TElCustomCryptoProvider Prov)
		{
		}

		public TElHMACKeyMaterial(TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
		}

		public byte[] Key
		{
			get { return FKey; }
			// A null value becomes an empty array, so FKey is never null.
			set { FKey = SBUtils.__Global.CloneBuffer(value) ?? new byte[0]; }
		}

		public void Dispose()
		{
			// Clears the key bytes in place. Arrays already returned by the Key getter are the
			// same array, so their holders see zeros.
			Array.Clear(FKey, 0, FKey.Length);
		}
	}

	/// <summary>
	/// A message digest or HMAC chosen by algorithm constant (SB_ALGORITHM_DGST_*, SB_ALGORITHM_MAC_*).
	/// The digests are BouncyCastle's: unlike .NET's HashAlgorithm they can copy their state (Clone),
	/// and they cover MD2, SHA-224 and GOST R 34.11-94, which .NET lacks.
	/// </summary>
	[ComVisible(true)]
	public class TElHashFunction : IDisposable
	{
		private readonly int FAlgorithm;
		private IDigest FDigest;
		private HMac FMac;

		public TElHashFunction(int Algorithm, TElCPParameters Params)
			: this(Algorithm, Params, null, null)
		{
		}

		public TElHashFunction(int Algorithm, TElCPParameters Params, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			SBCryptoProv.__Global.CheckProvider(Algorithm, Manager, Prov);
			FAlgorithm = Algorithm;
			FDigest = CreateDigest(Algorithm, Params);
			// CreateDigest returns null for the MAC constants too. Those need the key constructor.
			if (FDigest == null)
				throw new EElCryptoProviderError("Unsupported hash algorithm", Algorithm, true);
		}

		/// <summary>
		/// HMAC with Key (a TElHMACKeyMaterial). The parameter is typed object so that a plain null in
		/// the constructor calls above still picks the TElCPParameters overload.
		/// </summary>
		public TElHashFunction(int Algorithm, object Key, TElCustomCryptoProviderManager Manager, TElCustomCryptoProvider Prov)
		{
			TElHMACKeyMaterial km = Key as TElHMACKeyMaterial;
			// A non-null key of another type is rejected before the provider check. A null key
			// gets past this and fails below with "No key".
			if (Key != null && km == null)
				throw new EElCryptoProviderError("Invalid key material");
			SBCryptoProv.__Global.CheckProvider(Algorithm, Manager, Prov);
			FAlgorithm = Algorithm;
			int dgst = MacToDigest(Algorithm);
			if (dgst == 0)
				throw new EElCryptoProviderError("Unsupported MAC algorithm", Algorithm, true);
			if (km == null)
				throw new EElCryptoProviderError("No key for MAC algorithm", Algorithm, true);
			// FDigest stays null in HMAC mode. Update and Finish test FMac first, and Clone throws
			// because a null FDigest is not IMemoable.
			FMac = new HMac(CreateDigest(dgst, null));
			// km.Key is never null, so an empty HMAC key is accepted.
			FMac.Init(new KeyParameter(km.Key));
		}

		private TElHashFunction(int Algorithm, IDigest Digest)
		{
			FAlgorithm = Algorithm;
			FDigest = Digest;
		}

		public static bool IsAlgorithmSupported(int Algorithm)
		{
			// MacToDigest is tested because CreateDigest returns null for MAC constants.
			return MacToDigest(Algorithm) != 0 || CreateDigest(Algorithm, null) != null;
		}

		private static int MacToDigest(int Algorithm)
		{
			switch (Algorithm)
			{
				case C.SB_ALGORITHM_MAC_HMACSHA1: return C.SB_ALGORITHM_DGST_SHA1;
				case C.SB_ALGORITHM_MAC_HMACSHA224: return C.SB_ALGORITHM_DGST_SHA224;
				case C.SB_ALGORITHM_MAC_HMACSHA256: return C.SB_ALGORITHM_DGST_SHA256;
				case C.SB_ALGORITHM_MAC_HMACSHA384: return C.SB_ALGORITHM_DGST_SHA384;
				case C.SB_ALGORITHM_MAC_HMACSHA512: return C.SB_ALGORITHM_DGST_SHA512;
				case C.SB_ALGORITHM_MAC_HMACMD5: return C.SB_ALGORITHM_DGST_MD5;
				case C.SB_ALGORITHM_MAC_HMACRIPEMD: return C.SB_ALGORITHM_DGST_RIPEMD160;
				// 0 means not an HMAC algorithm, and callers test for it.
				default: return 0;
			}
		}

		// GOST R 34.11-94 parameter sets by OID: 1.2.643.2.2.30.0 (test), 1.2.643.2.2.30.1 (CryptoPro).
		private static readonly byte[] OID_GOST_TEST = { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x1E, 0x00 };
		/// <summary>
		/// These are compared whole against the parameter value, so the value must have exactly
		/// this form to match.
		/// </summary>
		private static readonly byte[] OID_GOST_CP = { 0x2A, 0x85, 0x03, 0x02, 0x02, 0x1E, 0x01 };

		private static IDigest CreateDigest(int Algorithm, TElCPParameters Params)
		{
			switch (Algorithm)
			{
				case C.SB_ALGORITHM_DGST_SHA1: return new Sha1Digest();
				case C.SB_ALGORITHM_DGST_MD5: return new MD5Digest();
				case C.SB_ALGORITHM_DGST_MD2: return new MD2Digest();
				case C.SB_ALGORITHM_DGST_SHA224: return new Sha224Digest();
				case C.SB_ALGORITHM_DGST_SHA256: return new Sha256Digest();
				case C.SB_ALGORITHM_DGST_SHA384: return new Sha384Digest();
				case C.SB_ALGORITHM_DGST_SHA512: return new Sha512Digest();
				case C.SB_ALGORITHM_DGST_RIPEMD160: return new RipeMD160Digest();
				case C.SB_ALGORITHM_DGST_GOST_R3411_1994:
				{
					byte[] ps = Params != null ? Params.GetValue(SBCryptoProv.__Global.SB_KEYPROP_GOST_R3410_DIGEST_PARAMSET) : null;
					// No parameter set, an empty one, or the CryptoPro set all select the "D-A"
					// S-box.
					if (ps == null || ps.Length == 0 || Arrays.AreEqual(ps, OID_GOST_CP))
						return new Gost3411Digest(Gost28147Engine.GetSBox("D-A"));
					if (Arrays.AreEqual(ps, OID_GOST_TEST))
						return new Gost3411Digest(Gost28147Engine.GetSBox("D-Test"));
					// An unknown set throws here, so the caller reports this error rather than
					// "Unsupported hash algorithm".
					throw new EElCryptoProviderError("Unsupported GOST R 34.11-94 parameter set");
				}
				default: return null;
			}
		}

		public int Algorithm
		{
			get { return FAlgorithm; }
		}

		public void Update(byte[] Buffer, int StartIndex, int Count)
		{
			// A Count of zero or less does nothing and is not an error.
			if (Count <= 0)
				return;
			if (FMac != null)
				FMac.BlockUpdate(Buffer, StartIndex, Count);
			else
				FDigest.BlockUpdate(Buffer, StartIndex, Count);
		}

		/// <summary>Hashes Count bytes of Stream from its position; Count 0 or less reads to the end.</summary>
		public void UpdateStream(Stream Stream, long Count)
		{
			byte[] buf = new byte[65536];
			long left = Count > 0 ? Count : long.MaxValue;
			while (left > 0)
			{
				// Min against buf.Length keeps the cast within int range.
				int n = Stream.Read(buf, 0, (int)Math.Min(buf.Length, left));
				// A stream shorter than Count ends the loop without an error.
				if (n <= 0)
					break;
				Update(buf, 0, n);
				left -= n;
			}
		}

		/// <summary>Returns the digest (or MAC) and starts over.</summary>
		public byte[] Finish()
		{
			byte[] Result;
			// BouncyCastle's DoFinal resets the digest or MAC, so the object can be reused for new
			// data.
			if (FMac != null)
			{
				Result = new byte[FMac.GetMacSize()];
				FMac.DoFinal(Result, 0);
			}
			else
			{
				Result = new byte[FDigest.GetDigestSize()];
				FDigest.DoFinal(Result, 0);
			}
			return Result;
		}

		/// <summary>A copy holding the same state, for digests (MACs cannot be copied).</summary>
		public TElHashFunction Clone()
		{
			IMemoable m = FDigest as IMemoable;
			if (m == null)
				throw new EElCryptoProviderError("This hash function cannot be copied", FAlgorithm, true);
			// The private constructor skips the provider check, because the copy shares this
			// object's algorithm.
			return new TElHashFunction(FAlgorithm, (IDigest)m.Copy());
		}

		public void Dispose()
		{
			// After Dispose, Update and Finish fail on the null fields, so the object cannot be
			// reused.
			FMac = null;
			FDigest = null;
		}
	}
}
