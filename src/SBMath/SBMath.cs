using System;
using System.Runtime.InteropServices;
using BigInteger = Org.BouncyCastle.Math.BigInteger;

namespace SBMath
{
	/// <summary>
	/// A long integer: Length 32-bit words in Digits, least significant first; Sign is true for
	/// values &gt;= 0.
	/// </summary>
	[ComVisible(true)]
	public class TLInt
	{
		public int Length;
		public uint[] Digits;
		public bool Sign;

		public TLInt()
		{
			Digits = new uint[1];
			Length = 1;
			Sign = true;
		}
	}

	/// <summary>The long-integer functions used by the XML signature code, computed with BouncyCastle's BigInteger.</summary>
	[ComVisible(true)]
	public sealed class __Global
	{
		internal static BigInteger ToBig(TLInt A)
		{
			byte[] b = new byte[A.Length * 4];
			for (int i = 0; i < A.Length; i++)
			{
				uint d = A.Digits[i];
				int p = b.Length - 4 * (i + 1);
				b[p] = (byte)(d >> 24); b[p + 1] = (byte)(d >> 16); b[p + 2] = (byte)(d >> 8); b[p + 3] = (byte)d;
			}
			BigInteger v = new BigInteger(1, b);
			return A.Sign ? v : v.Negate();
		}

		internal static void FromBig(TLInt A, BigInteger V)
		{
			A.Sign = V.SignValue >= 0;
			byte[] b = V.Abs().ToByteArrayUnsigned();
			int n = Math.Max(1, (b.Length + 3) / 4);
			if (A.Digits == null || A.Digits.Length < n)
				A.Digits = new uint[n];
			Array.Clear(A.Digits, 0, A.Digits.Length);
			for (int i = 0; i < b.Length; i++)
				A.Digits[i / 4] |= (uint)b[b.Length - 1 - i] << (8 * (i % 4));
			A.Length = n;
		}

		public static void LCreate(out TLInt A)
		{
			A = new TLInt();
		}

		public static void LDestroy(ref TLInt A)
		{
			A = null;
		}

		public static void LZero(ref TLInt A)
		{
			FromBig(A, BigInteger.Zero);
		}

		public static bool LNull(TLInt A)
		{
			for (int i = 0; i < A.Length; i++)
				if (A.Digits[i] != 0)
					return false;
			return true;
		}

		public static void LCopy(ref TLInt Dest, TLInt Source)
		{
			FromBig(Dest, ToBig(Source));
		}

		public static void LAdd(TLInt A, TLInt B, ref TLInt C)
		{
			FromBig(C, ToBig(A).Add(ToBig(B)));
		}

		public static void LMult(TLInt A, TLInt B, ref TLInt C)
		{
			FromBig(C, ToBig(A).Multiply(ToBig(B)));
		}

		/// <summary>Divides A by the word B: Quotient gets the quotient, Remainder the remainder.</summary>
		public static void LDivSh(TLInt A, uint B, TLInt Quotient, TLInt Remainder)
		{
			BigInteger[] qr = ToBig(A).DivideAndRemainder(BigInteger.ValueOf(B));
			FromBig(Quotient, qr[0]);
			FromBig(Remainder, qr[1]);
		}

		/// <summary>Sets A from hexadecimal text, with an optional leading '-'.</summary>
		public static void LInit(ref TLInt A, string Num)
		{
			string s = Num == null ? "" : Num.Trim();
			bool neg = s.Length > 0 && s[0] == '-';
			if (neg)
				s = s.Substring(1);
			BigInteger v = BigInteger.Zero;
			foreach (char c in s)
			{
				int d = HexToDecDigit(c);
				if (d < 0)
					throw new SBUtils.ESecureBlackboxError("Invalid hexadecimal number: " + Num);
				v = v.ShiftLeft(4).Add(BigInteger.ValueOf(d));
			}
			FromBig(A, neg ? v.Negate() : v);
		}

		/// <summary>The value as upper-case hexadecimal text without leading zeros ("0" for zero).</summary>
		public static string LToStr(TLInt A)
		{
			BigInteger v = ToBig(A);
			string s = v.Abs().ToString(16).ToUpperInvariant();
			return v.SignValue < 0 ? "-" + s : s;
		}

		/// <summary>The value of a hexadecimal digit, or -1.</summary>
		public static int HexToDecDigit(char C)
		{
			if (C >= '0' && C <= '9') return C - '0';
			if (C >= 'A' && C <= 'F') return C - 'A' + 10;
			if (C >= 'a' && C <= 'f') return C - 'a' + 10;
			return -1;
		}
	}
}
