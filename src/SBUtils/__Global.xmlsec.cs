using System;
using System.Text;

namespace SBUtils
{
	// Members that the XML security units call.
	public sealed partial class __Global
	{
		public static byte[] StrToUTF8(string S)
		{
			return Encoding.UTF8.GetBytes(S ?? "");
		}

		public static string UTF8ToStr(byte[] Buffer)
		{
			return Buffer == null ? "" : Encoding.UTF8.GetString(Buffer);
		}

		/// <summary>A copy of the whole buffer (null gives an empty one).</summary>
		public static byte[] Copy(byte[] Buffer)
		{
			return Buffer == null ? new byte[0] : (byte[])Buffer.Clone();
		}

		/// <summary>Writes A big-endian into Buffer, four bytes per word of A.</summary>
		public static void LIntToPointer(SBMath.TLInt A, ref byte[] Buffer)
		{
			Buffer = new byte[A.Length * 4];
			for (int i = 0; i < A.Length; i++)
			{
				uint d = A.Digits[i];
				int p = Buffer.Length - 4 * (i + 1);
				Buffer[p] = (byte)(d >> 24); Buffer[p + 1] = (byte)(d >> 16); Buffer[p + 2] = (byte)(d >> 8); Buffer[p + 3] = (byte)d;
			}
		}

		/// <summary>Sets A to the unsigned big-endian number in Buffer.</summary>
		public static void PointerToLInt(ref SBMath.TLInt A, byte[] Buffer)
		{
			SBMath.__Global.FromBig(A, new Org.BouncyCastle.Math.BigInteger(1, Buffer ?? new byte[0]));
		}
	}
}
