using System.Runtime.InteropServices;

namespace SBConstants
{
	/// <summary>Object identifiers (DER content bytes) of the public key units.</summary>
	public sealed partial class __Global
	{
		/// <summary>
		/// Each array is built once, when the class is first used. readonly fixes the reference,
		/// not the bytes, and every caller shares the same array.
		/// </summary>
		public static readonly byte[] SB_OID_RSAENCRYPTION = SBUtils.__Global.StrToOID("1.2.840.113549.1.1.1");
		public static readonly byte[] SB_OID_EC_GOST_CP_A = SBUtils.__Global.StrToOID("1.2.643.2.2.35.1");
		public static readonly byte[] SB_OID_GOST_R3411_1994_PARAM_CP = SBUtils.__Global.StrToOID("1.2.643.2.2.30.1");
		public static readonly byte[] SB_OID_GOST_28147_1989_PARAM_CP_A = SBUtils.__Global.StrToOID("1.2.643.2.2.31.1");
	}
}
