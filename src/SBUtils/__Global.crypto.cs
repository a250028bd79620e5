using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Security;
using C = SBConstants.__Global;

namespace SBUtils
{
	public sealed partial class __Global
	{
		private static readonly SecureRandom FRandom = new SecureRandom();

		/// <summary>A random number in [0, Max); 0 when Max is 0.</summary>
		public static uint SBRndGenerate(uint Max)
		{
			if (Max == 0)
				return 0;
			// limit is the largest multiple of Max not above 2^32, so v % Max stays uniform. For
			// Max = 3, limit = 4294967295 and only that top value is redrawn.
			ulong limit = 0x100000000UL - 0x100000000UL % Max;
			byte[] b = new byte[4];
			uint v;
			do
			{
				// The generator is shared by all threads, so every use takes its lock.
				lock (FRandom)
					FRandom.NextBytes(b);
				v = BitConverter.ToUInt32(b, 0);
			} while (v >= limit);
			return v % Max;
		}

		/// <summary>Fills the first Count bytes of Buffer with random bytes, growing it if short.</summary>
		public static void SBRndGenerate(ref byte[] Buffer, int Count)
		{
			if (Count <= 0)
				return;
			// Array.Resize keeps existing bytes and only grows the buffer; a null buffer becomes a
			// new array of Count bytes.
			if (Buffer == null || Buffer.Length < Count)
				Array.Resize(ref Buffer, Count);
			lock (FRandom)
				FRandom.NextBytes(Buffer, 0, Count);
		}

		/// <summary>Mixes the current time into the generator's seed.</summary>
		public static void SBRndSeedTime()
		{
			lock (FRandom)
				FRandom.SetSeed(DateTime.UtcNow.Ticks);
		}

		public static byte[] DigestToBinary128(TMessageDigest128 Digest)
		{
			byte[] r = new byte[16];
			uint[] w = { Digest.A, Digest.B, Digest.C, Digest.D };
			for (int i = 0; i < 16; i++)
				r[i] = (byte)(w[i >> 2] >> (8 * (i & 3)));
			return r;
		}

		public static byte[] DigestToBinary160(TMessageDigest160 Digest)
		{
			byte[] r = new byte[20];
			uint[] w = { Digest.A, Digest.B, Digest.C, Digest.D, Digest.E };
			for (int i = 0; i < 20; i++)
				r[i] = (byte)(w[i >> 2] >> (8 * (3 - (i & 3))));
			return r;
		}

		public static byte[] DigestToByteArray160(TMessageDigest160 Digest)
		{
			return DigestToBinary160(Digest);
		}

		public static TMessageDigest128 BinaryToDigest128(byte[] Buffer)
		{
			uint[] w = new uint[4];
			// Walking down from byte 15 rebuilds little-endian words, the inverse of
			// DigestToBinary128. Buffer needs at least 16 bytes.
			for (int i = 15; i >= 0; i--)
				w[i >> 2] = (w[i >> 2] << 8) | Buffer[i];
			TMessageDigest128 d;
			d.A = w[0];
			d.B = w[1];
			d.C = w[2];
			d.D = w[3];
			return d;
		}

		public static TMessageDigest160 BinaryToDigest160(byte[] Buffer)
		{
			uint[] w = new uint[5];
			// Big-endian words, the inverse of DigestToBinary160. Buffer needs at least 20 bytes.
			for (int i = 0; i < 20; i++)
				w[i >> 2] = (w[i >> 2] << 8) | Buffer[i];
			TMessageDigest160 d;
			d.A = w[0];
			d.B = w[1];
			d.C = w[2];
			d.D = w[3];
			d.E = w[4];
			return d;
		}

		private static readonly Dictionary<string, int> FHashOIDs = new Dictionary<string, int>
		{
			{ "1.3.14.3.2.26", C.SB_ALGORITHM_DGST_SHA1 },
			{ "1.2.840.113549.2.5", C.SB_ALGORITHM_DGST_MD5 },
			{ "1.2.840.113549.2.2", C.SB_ALGORITHM_DGST_MD2 },
			{ "2.16.840.1.101.3.4.2.4", C.SB_ALGORITHM_DGST_SHA224 },
			{ "2.16.840.1.101.3.4.2.1", C.SB_ALGORITHM_DGST_SHA256 },
			{ "2.16.840.1.101.3.4.2.2", C.SB_ALGORITHM_DGST_SHA384 },
			{ "2.16.840.1.101.3.4.2.3", C.SB_ALGORITHM_DGST_SHA512 },
			{ "1.3.36.3.2.1", C.SB_ALGORITHM_DGST_RIPEMD160 },
			{ "1.2.643.2.2.9", C.SB_ALGORITHM_DGST_GOST_R3411_1994 },
		};

		/// <summary>The SB_ALGORITHM_DGST_* constant of a hash OID (DER content bytes); 0x7FFF (unknown) otherwise.</summary>
		public static int GetHashAlgorithmByOID(byte[] OID)
		{
			// The length goes into a single short-form byte, so content longer than 127 bytes is
			// refused.
			if (OID == null || OID.Length == 0 || OID.Length > 127)
				return C.SB_ALGORITHM_UNKNOWN;
			byte[] der = new byte[OID.Length + 2];
			// Tag 6 is OBJECT IDENTIFIER.
			der[0] = 6;
			der[1] = (byte)OID.Length;
			Buffer.BlockCopy(OID, 0, der, 2, OID.Length);
			string id;
			try
			{
				id = ((DerObjectIdentifier)Asn1Object.FromByteArray(der)).Id;
			}
			catch (Exception)
			{
				return C.SB_ALGORITHM_UNKNOWN;
			}
			int alg;
			return FHashOIDs.TryGetValue(id, out alg) ? alg : C.SB_ALGORITHM_UNKNOWN;
		}

		private static readonly List<object> FGlobalObjects = new List<object>();

		/// <summary>Keeps Obj alive for the process and disposes it at exit.</summary>
		public static void RegisterGlobalObject(object Obj)
		{
			lock (FGlobalObjects)
			{
				// The list only empties at exit, so the exit handler is attached once, on the
				// first registration.
				if (FGlobalObjects.Count == 0)
					AppDomain.CurrentDomain.ProcessExit += (s, e) =>
					{
						lock (FGlobalObjects)
						{
							foreach (object o in FGlobalObjects)
								(o as IDisposable)?.Dispose();
							FGlobalObjects.Clear();
						}
					};
				FGlobalObjects.Add(Obj);
			}
		}
	}
}
