using System.Runtime.InteropServices;

namespace SBPGPConstants
{
	/// <summary>Strength of the string-to-key protection: none, simple, salted, iterated and salted.</summary>
	[ComVisible(true)]
	public enum TSBPGPProtectionType
	{
		ptNone,
		ptLow,
		ptNormal,
		ptHigh
	}

	/// <summary>String-to-key specifier types (RFC 4880, 3.7.1).</summary>
	[ComVisible(true)]
	public static class TSBPGPS2KType
	{
		public const int s2kSimple = 0;
		public const int s2kSalted = 1;
		public const int s2kIteratedSalted = 3;
	}
}
