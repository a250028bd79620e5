using System.Runtime.InteropServices;

namespace SBConstants
{
	/// <summary>Algorithm identifiers of the hash, MAC and cipher units.</summary>
	[ComVisible(true)]
	public sealed partial class __Global
	{
		/// <summary>
		/// This value is used for algorithms that are not listed.
		/// </summary>
		public const int SB_ALGORITHM_UNKNOWN = 0x7FFF;

		/// <summary>
		/// The high byte groups the families: 0x70 ciphers, 0x71 digests and 0x73 MACs. The
		/// numbering has gaps.
		/// </summary>
		public const int SB_ALGORITHM_CNT_RC4 = 0x7001;
		public const int SB_ALGORITHM_CNT_DES = 0x7002;
		public const int SB_ALGORITHM_CNT_3DES = 0x7003;
		public const int SB_ALGORITHM_CNT_AES128 = 0x7005;
		public const int SB_ALGORITHM_CNT_AES192 = 0x7006;
		public const int SB_ALGORITHM_CNT_AES256 = 0x7007;
		public const int SB_ALGORITHM_CNT_IDEA = 0x700D;
		public const int SB_ALGORITHM_CNT_CAST128 = 0x700E;
		public const int SB_ALGORITHM_CNT_BLOWFISH = 0x7010;
		public const int SB_ALGORITHM_CNT_TWOFISH = 0x7011;
		public const int SB_ALGORITHM_CNT_CAMELLIA128 = 0x7019;
		public const int SB_ALGORITHM_CNT_CAMELLIA192 = 0x701A;
		public const int SB_ALGORITHM_CNT_CAMELLIA256 = 0x701B;

		/// <summary>
		/// These are matched as plain ints by IsAlgorithmSupported, so they must not collide with
		/// values in the other families.
		/// </summary>
		public const int SB_ALGORITHM_DGST_SHA1 = 0x7101;
		public const int SB_ALGORITHM_DGST_MD5 = 0x7102;
		public const int SB_ALGORITHM_DGST_MD2 = 0x7103;
		public const int SB_ALGORITHM_DGST_SHA256 = 0x7104;
		public const int SB_ALGORITHM_DGST_SHA384 = 0x7105;
		public const int SB_ALGORITHM_DGST_SHA512 = 0x7106;
		public const int SB_ALGORITHM_DGST_SHA224 = 0x7107;
		public const int SB_ALGORITHM_DGST_RIPEMD160 = 0x7109;
		public const int SB_ALGORITHM_DGST_GOST_R3411_1994 = 0x710C;

		public const int SB_ALGORITHM_MAC_HMACSHA1 = 0x7301;
		public const int SB_ALGORITHM_MAC_HMACSHA224 = 0x7302;
		public const int SB_ALGORITHM_MAC_HMACSHA256 = 0x7303;
		public const int SB_ALGORITHM_MAC_HMACSHA384 = 0x7304;
		public const int SB_ALGORITHM_MAC_HMACSHA512 = 0x7305;
		public const int SB_ALGORITHM_MAC_HMACMD5 = 0x7306;
		public const int SB_ALGORITHM_MAC_HMACRIPEMD = 0x7307;
	}
}
