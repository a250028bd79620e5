using System;

namespace SBUtils
{
	// String helpers of the XML units; positions are one-based, as in the original code.
	public sealed partial class __Global
	{
		/// <summary>Text of false and true, indexed by the boolean's ordinal.</summary>
		public static readonly string[] BooleanStrings = new string[] { "false", "true" };

		public static int ElLength(string S)
		{
			return S == null ? 0 : S.Length;
		}

		public static char ElGetChar(string S, int Index)
		{
			return S[Index - 1];
		}

		/// <summary>Count characters from the one-based Index, clipped at the end of S.</summary>
		public static string ElCopy(string S, int Index, int Count)
		{
			return Copy(S, Index, Count);
		}

		/// <summary>Count characters from the one-based Index, clipped at the end of S.</summary>
		public static string Copy(string S, int Index, int Count)
		{
			int len = S == null ? 0 : S.Length;
			if (Index < 1)
				Index = 1;
			Count = Math.Min(Count, len - Index + 1);
			return Count <= 0 ? "" : S.Substring(Index - 1, Count);
		}
	}
}
