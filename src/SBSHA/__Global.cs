using System.Runtime.InteropServices;
using System.Security.Cryptography;
using SBUtils;

namespace SBSHA
{
	[ComVisible(true)]
	public sealed class __Global
	{
		private __Global()
		{
		}

		public static TMessageDigest160 HashSHA1(byte[] Buffer)
		{
			using (SHA1 sha = SHA1.Create())
				return SBUtils.__Global.BinaryToDigest160(sha.ComputeHash(Buffer ?? new byte[0]));
		}
	}
}
