using System;
using System.Runtime.InteropServices;
using SBPGPExceptions;

namespace SBPGPUtils
{
	/// <summary>A public-key encrypted session key: one MPI for RSA, two (g^k, m*y^k) for ElGamal.</summary>
	[ComVisible(true)]
	public class TSBPGPEncryptedSymmetricKey
	{
		public byte[][] MPIs;

		public TSBPGPEncryptedSymmetricKey(params byte[][] Values)
		{
			MPIs = Values;
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public sealed partial class __Global
	{
		private __Global()
		{
		}

		/// <summary>Key size in bytes of an OpenPGP symmetric algorithm (RFC 4880, 9.2).</summary>
		public static int SKGetKeySize(int Alg)
		{
			switch (Alg)
			{
				case 1: case 3: case 4: case 7: return 16;
				case 2: case 8: return 24;
				case 9: case 10: return 32;
				default: throw new EElPGPUnsupportedAlgorithmException(string.Format("Unsupported symmetric algorithm : {0}", Alg));
			}
		}

		public static int SKGetBlockSize(int Alg)
		{
			switch (Alg)
			{
				case 1: case 2: case 3: case 4: return 8;
				case 7: case 8: case 9: case 10: return 16;
				default: throw new EElPGPUnsupportedAlgorithmException(string.Format("Unsupported symmetric algorithm : {0}", Alg));
			}
		}

		/// <summary>RSA (1, 2) and ElGamal (16, 20) can encrypt session keys.</summary>
		public static bool IsPublicKeyEncryptionAlgorithm(int Alg)
		{
			return Alg == 1 || Alg == 2 || Alg == 16 || Alg == 20;
		}

		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>Seconds since 1970-01-01 UTC, as OpenPGP and PE headers store times.</summary>
		public static uint DateTimeToTimestamp(DateTime Value)
		{
			double S = (Value - UnixEpoch).TotalSeconds;
			return S <= 0 ? 0 : (uint)Math.Min(S, uint.MaxValue);
		}

		public static DateTime TimestampToDateTime(uint Value)
		{
			return UnixEpoch.AddSeconds(Value);
		}

		/// <summary>Reads an MPI (16-bit bit count, then the bytes) at Index; advances Index.</summary>
		internal static byte[] ReadMPI(byte[] Buffer, ref int Index)
		{
			if (Index + 2 > Buffer.Length)
				throw new EElPGPException("Invalid MPI");
			int Bits = (Buffer[Index] << 8) | Buffer[Index + 1];
			int Len = (Bits + 7) / 8;
			if (Index + 2 + Len > Buffer.Length)
				throw new EElPGPException("Invalid MPI");
			byte[] Result = SBUtils.__Global.Copy(Buffer, Index + 2, Len);
			Index += 2 + Len;
			return Result;
		}

		/// <summary>Encodes an unsigned big-endian value as an MPI, without leading zero bytes.</summary>
		internal static byte[] WriteMPI(byte[] Value)
		{
			int Start = 0;
			while (Start < Value.Length && Value[Start] == 0)
				Start++;
			int Len = Value.Length - Start;
			int Bits = Len == 0 ? 0 : (Len - 1) * 8 + (32 - CountLeadingZeros(Value[Start]));
			byte[] Result = new byte[Len + 2];
			Result[0] = (byte)(Bits >> 8);
			Result[1] = (byte)Bits;
			Array.Copy(Value, Start, Result, 2, Len);
			return Result;
		}

		private static int CountLeadingZeros(uint V)
		{
			int N = 0;
			for (uint Bit = 0x80000000; Bit != 0 && (V & Bit) == 0; Bit >>= 1)
				N++;
			return N;
		}
	}
}
