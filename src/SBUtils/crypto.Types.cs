using System.Runtime.InteropServices;

namespace SBUtils
{
	/// <summary>A 128-bit digest (MD5) as four little-endian words.</summary>
	[ComVisible(true)]
	public struct TMessageDigest128
	{
		public uint A, B, C, D;
	}

	/// <summary>A 160-bit digest (SHA-1, RIPEMD-160) as five big-endian words.</summary>
	[ComVisible(true)]
	public struct TMessageDigest160
	{
		public uint A, B, C, D, E;
	}
}
