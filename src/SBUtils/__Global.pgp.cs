namespace SBUtils
{
	public sealed partial class __Global
	{
		/// <summary>True when Count bytes of A from IndexA equal those of B from IndexB.</summary>
		public static bool CompareMem(byte[] A, int IndexA, byte[] B, int IndexB, int Count)
		{
			if (A == null || B == null || IndexA + Count > A.Length || IndexB + Count > B.Length)
				return false;
			for (int i = 0; i < Count; i++)
				if (A[IndexA + i] != B[IndexB + i])
					return false;
			return true;
		}
	}
}
