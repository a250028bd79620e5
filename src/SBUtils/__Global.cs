using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace SBUtils
{
	/// <summary>
	/// The unit's functions: buffers, strings, numbers and the licence query shared by all units.
	/// Other files of this folder add to it.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public sealed partial class __Global
	{
		public static readonly byte[] EmptyArray = new byte[0];
		/// <summary>
		/// This is the same instance as EmptyArray.
		/// </summary>
		public static readonly byte[] EmptyBuffer = EmptyArray;

		private __Global()
		{
		}

		/// <summary>Disposes the object when it can be disposed, and clears the reference.</summary>
		public static void FreeAndNil(ref object Obj)
		{
			IDisposable d = Obj as IDisposable;
			// The reference is cleared before Dispose, so Obj is null even when Dispose throws.
			Obj = null;
			if (d != null)
				d.Dispose();
		}

		public static void SetLength<T>(ref T[] A, int Length)
		{
			// A negative length gives an empty array.
			Array.Resize(ref A, Math.Max(Length, 0));
		}

		public static void SetLength(ref string S, int Length)
		{
			S = S ?? "";
			// Growing pads with '\0'; a negative length gives "".
			S = Length <= S.Length ? S.Substring(0, Math.Max(Length, 0)) : S.PadRight(Length, '\0');
		}

		public static void Move(Array Source, int SourceIndex, Array Dest, int DestIndex, int Count)
		{
			// A zero or negative Count does nothing.
			if (Count > 0)
				Array.Copy(Source, SourceIndex, Dest, DestIndex, Count);
		}

		/// <summary>Count bytes of Buffer from the zero-based Index.</summary>
		public static byte[] Copy(byte[] Buffer, int Index, int Count)
		{
			int len = Buffer == null ? 0 : Buffer.Length;
			// Count is clipped to what remains: with length 10, Index 8 and Count 5, two bytes are
			// returned.
			Count = Math.Min(Count, len - Index);
			if (Count <= 0)
				return EmptyArray;
			byte[] Result = new byte[Count];
			Array.Copy(Buffer, Index, Result, 0, Count);
			return Result;
		}

		public static void FillChar(byte[] Buffer, int Count, byte Value, int Index)
		{
			for (int i = 0; i < Count; i++)
				Buffer[Index + i] = Value;
		}

		public static long Min(long A, long B) { return A < B ? A : B; }
		public static long Max(long A, long B) { return A > B ? A : B; }

		public static byte[] CloneBuffer(byte[] Buffer)
		{
			// A null buffer gives the shared EmptyArray, not a new array.
			return Buffer == null ? EmptyArray : (byte[])Buffer.Clone();
		}

		public static byte[] CloneArray(byte[] Buffer)
		{
			return CloneBuffer(Buffer);
		}

		/// <summary>True when both buffers hold the same bytes; null counts as empty.</summary>
		public static bool CompareContent(byte[] A, byte[] B)
		{
			int la = A == null ? 0 : A.Length, lb = B == null ? 0 : B.Length;
			if (la != lb)
				return false;
			for (int i = 0; i < la; i++)
				if (A[i] != B[i])
					return false;
			return true;
		}

		public static bool CompareMem(byte[] A, byte[] B)
		{
			return CompareContent(A, B);
		}

		public static byte[] SBConcatBuffers(byte[] A, byte[] B)
		{
			byte[] Result = new byte[(A == null ? 0 : A.Length) + (B == null ? 0 : B.Length)];
			Move(A ?? EmptyArray, 0, Result, 0, A == null ? 0 : A.Length);
			Move(B ?? EmptyArray, 0, Result, A == null ? 0 : A.Length, B == null ? 0 : B.Length);
			return Result;
		}

		public static string Trim(string S)
		{
			return S == null ? "" : S.Trim();
		}

		public static string LowerCase(string S)
		{
			return S == null ? "" : S.ToLowerInvariant();
		}

		public static bool SameText(string A, string B)
		{
			return string.Equals(A ?? "", B ?? "", StringComparison.OrdinalIgnoreCase);
		}

		public static string IntToStr(long Value)
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}

		public static string IntToHex(long Value, int Digits)
		{
			// Digits is a minimum width: IntToHex(255, 4) gives "00FF". Negative values print as
			// 16 two's-complement digits.
			return Value.ToString("X" + Digits, CultureInfo.InvariantCulture);
		}

		/// <summary>Reads a decimal or $-prefixed hex integer; throws FormatException otherwise.</summary>
		public static int StrToInt(string S)
		{
			int Result;
			if (!TryStrToInt(S, out Result))
				throw new FormatException("'" + S + "' is not a valid integer value");
			return Result;
		}

		public static int StrToIntDef(string S, int Default)
		{
			int Result;
			return TryStrToInt(S, out Result) ? Result : Default;
		}

		private static bool TryStrToInt(string S, out int Result)
		{
			S = Trim(S);
			// "0x" is accepted as well as "$". Hex takes no sign, and "$FFFFFFFF" reads as -1.
			if (S.StartsWith("$") || S.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
				return int.TryParse(S.Substring(S[0] == '$' ? 1 : 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out Result);
			// Only a leading sign is allowed; no thousands separators or exponent.
			return int.TryParse(S, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out Result);
		}

		/// <summary>Each character's low byte, as the one-byte strings of the original code.</summary>
		public static byte[] BytesOfString(string S)
		{
			if (S == null)
				return EmptyArray;
			byte[] Result = new byte[S.Length];
			for (int i = 0; i < S.Length; i++)
				Result[i] = (byte)S[i];
			return Result;
		}

		public static string StringOfBytes(byte[] Buffer)
		{
			if (Buffer == null)
				return "";
			StringBuilder sb = new StringBuilder(Buffer.Length);
			foreach (byte b in Buffer)
				sb.Append((char)b);
			return sb.ToString();
		}

		/// <summary>UTF-16LE bytes of the string.</summary>
		public static byte[] WideBytesOf(string S)
		{
			return Encoding.Unicode.GetBytes(S ?? "");
		}

		public static string WideStringOf(byte[] Buffer)
		{
			return Buffer == null ? "" : Encoding.Unicode.GetString(Buffer);
		}

		public static DateTime UTCNow()
		{
			return DateTime.UtcNow;
		}
	}
}
