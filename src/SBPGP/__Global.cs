/*
 * Holds the option and stage constants for OpenPGP writers and readers in a class that cannot be
 * instantiated, since its only constructor is private.
 */
using System.Runtime.InteropServices;

namespace SBPGP
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public sealed class __Global
	{
		/// <summary>
		/// Writer options are distinct bits and can be OR-ed, e.g. 2 | 4 | 16 = 22 asks for
		/// compression, encryption and armor together.
		/// </summary>
		internal const int SB_PGP_WRITER_ENVELOPE = 1;
		internal const int SB_PGP_WRITER_COMPRESS = 2;
		internal const int SB_PGP_WRITER_ENCRYPT = 4;
		internal const int SB_PGP_WRITER_SIGN = 8;
		internal const int SB_PGP_WRITER_ARMOR = 16;
		internal const int SB_PGP_WRITER_SIGN_CLEARTEXT = 32;

		internal const int SB_PGP_WRITER_USESYMENCPRO = 1024;
		internal const int SB_PGP_WRITER_USEONEPASSSIG = 2048;

		/// <summary>
		/// Reader values count 1 to 7 instead of using bits, so each names one stage and they
		/// cannot be combined.
		/// </summary>
		internal const int SB_PGP_READER_UNENVELOPE = 1;
		internal const int SB_PGP_READER_DECOMPRESS = 2;
		internal const int SB_PGP_READER_DECRYPT = 3;
		internal const int SB_PGP_READER_DEARMOR = 4;
		internal const int SB_PGP_READER_VERIFY_CLEARTEXT = 5;
		internal const int SB_PGP_READER_VERIFY_ONEPASS = 6;
		internal const int SB_PGP_READER_VERIFY_CANONICAL = 7;

		private __Global()
			: base()
		{
		}
	}
}
