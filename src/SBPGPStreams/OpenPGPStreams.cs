/*
 * Defines stage numbers for the OpenPGP stream processors, a set of small static classes that each
 * expose one public mutable Value field, and enums, delegates and constants for zip and zlib
 * handling. None of these types holds any logic. The holder fields are process-wide, so a value
 * written through any of them is seen by all code that reads it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SBPGPStreams
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public sealed class __Global
	{
		/// <summary>
		/// 255 lies outside every stage range below, so it can mark a finished stream whatever its
		/// kind.
		/// </summary>
		internal const int STATE_STRM_OVER = 255;
		/// <summary>
		/// Each processing kind numbers its stages from 0, so the same value means different stages
		/// in different streams and has to be read together with the stream kind.
		/// </summary>
		internal const int STATE_STRM_START = 0;
		internal const int STATE_STRM_ENVELOPE_START = 0;
		internal const int STATE_STRM_ENVELOPE_DATA = 1;
		internal const int STATE_STRM_DECRYPT_START = 0;
		internal const int STATE_STRM_DECRYPT_ESKS = 1;
		internal const int STATE_STRM_DECRYPT_DATA = 2;
		internal const int STATE_STRM_DECRYPT_DATA_PREFIX = 3;
		internal const int STATE_STRM_ENCRYPT_START = 0;
		internal const int STATE_STRM_ENCRYPT_DATA = 1;
		internal const int STATE_STRM_UNENVELOPE_START = 0;
		internal const int STATE_STRM_UNENVELOPE_DATA = 1;
		internal const int STATE_STRM_DEARMOR_START = 0;
		internal const int STATE_STRM_DEARMOR_HEADERS = 1;
		internal const int STATE_STRM_DEARMOR_DATA = 2;
		internal const int STATE_STRM_DEARMOR_CRC = 3;
		internal const int STATE_STRM_DEARMOR_FOOTER = 4;
		internal const int STATE_STRM_CLEARTEXT_VERIFY_START = 0;
		internal const int STATE_STRM_CLEARTEXT_VERIFY_HEADER = 1;
		internal const int STATE_STRM_CLEARTEXT_VERIFY_DATA = 2;
		internal const int STATE_STRM_CLEARTEXT_VERIFY_SIG = 3;
		/// <summary>
		/// One-pass verification skips 1 and goes from 0 to 2 and then 3.
		/// </summary>
		internal const int STATE_STRM_ONEPASS_VERIFY_START = 0;
		internal const int STATE_STRM_ONEPASS_VERIFY_CONT = 2;
		internal const int STATE_STRM_ONEPASS_VERIFY_SIGPKT = 3;
		internal const int SB_PGP_ARMOR_BLOCK_SIZE = 16;

		private __Global()
			: base()
		{
		}
	}

	/// <summary>
	/// Holds one mutable reference shared across the process; it stays null until something assigns
	/// it.
	/// </summary>
	internal static class TElPGPStreamClass
	{
		public static TElPGPStream.MetaClass Value;
	}
}

namespace SBPGP
{
	internal static class TSBPGPCompressedEvent
	{
		public static SBUtils.TNotifyEvent Value;
	}
}

namespace SBPGPConstants
{
	/// <summary>
	/// Integer holders start at 0 and byte-array holders at null until assigned.
	/// </summary>
	internal static class TSBPGPSymmetricKeyAlgorithm
	{
		public static int Value;
	}

	internal static class TSBPGPPublicKeyAlgorithm
	{
		public static int Value;
	}

	internal static class TSBPGPHashAlgorithm
	{
		public static int Value;
	}

	internal static class TSBPGPCompressionAlgorithm
	{
		public static int Value;
	}
}

namespace SBPGPEntities
{
	internal static class TSBPGPReasonForRevocation
	{
		public static int Value;
	}
}

namespace SBPGPExceptions
{
	internal static class EElPGPSignatureException
	{
		public static EElPGPInvalidSignatureException Value;
	}
}

namespace SBPGPKeys
{
	/// <summary>
	/// A separate type from the same-named class in SBPGPConstants, so each has its own independent
	/// Value.
	/// </summary>
	internal static class TSBPGPPublicKeyAlgorithm
	{
		public static int Value;
	}

	internal static class TSBPGPUserCertificationType
	{
		public static int Value;
	}

	internal static class TSBPGPKeyTrust
	{
		public static int Value;
	}
}

namespace SBPGPUtils
{
	internal static class TSBMPInt
	{
		public static byte[] Value;
	}

	internal static class TSBKeyID
	{
		public static byte[] Value;
	}

	internal static class TSBKeyIDs
	{
		public static byte[][] Value;
	}

	internal static class TSBKeyFP
	{
		public static byte[] Value;
	}

	internal static class TSBSalt
	{
		public static byte[] Value;
	}
}

namespace Ionic
{
	/// <summary>
	/// Each member's Description attribute carries its operator symbol as text, for example "&gt;="
	/// for GreaterThanOrEqualTo.
	/// </summary>
	internal enum ComparisonOperator
	{
		[System.ComponentModel.Description(">")]
		GreaterThan,
		[System.ComponentModel.Description(">=")]
		GreaterThanOrEqualTo,
		[System.ComponentModel.Description("<")]
		LesserThan,
		[System.ComponentModel.Description("<=")]
		LesserThanOrEqualTo,
		[System.ComponentModel.Description("=")]
		EqualTo,
		[System.ComponentModel.Description("!=")]
		NotEqualTo
	}

	internal enum LogicalConjunction
	{
		NONE,
		AND,
		OR,
		XOR
	}

	internal enum WhichTime
	{
		atime,
		mtime,
		ctime
	}
}

namespace Ionic.Zip
{
	internal enum AddOrUpdateAction
	{
		AddOnly,
		AddOrUpdate
	}

	[ComVisible(true)]
	public delegate void CloseDelegate(string entryName, Stream stream);

	[ComVisible(true)]
	public enum CompressionMethod
	{
		/// <summary>
		/// These values match the zip format's method numbers: 0 for stored data and 8 for deflate.
		/// </summary>
		None,
		Deflate = 8
	}

	internal enum CryptoMode
	{
		Encrypt,
		Decrypt
	}

	[ComVisible(true)]
	public enum EncryptionAlgorithm
	{
		None,
		PkzipWeak,
		WinZipAes128,
		WinZipAes256,
		Unsupported
	}

	[ComVisible(true)]
	public enum ExtractExistingFileAction
	{
		Throw,
		OverwriteSilently,
		DoNotOverwrite,
		InvokeExtractProgressEvent
	}

	[ComVisible(true)]
	public delegate Stream OpenDelegate(string entryName);

	[ComVisible(true)]
	public delegate Zlib.CompressionLevel SetCompressionCallback(string localFileName, string fileNameInArchive);

	[ComVisible(true)]
	public delegate void WriteDelegate(string entryName, Stream stream);

	/// <summary>
	/// Default is an alias of Never, so both compare equal at value 0.
	/// </summary>
	[ComVisible(true)]
	public enum Zip64Option
	{
		Default = Never,
		Never = 0,
		AsNecessary = 1,
		Always = 2
	}

	[ComVisible(true)]
	public enum ZipEntrySource
	{
		None,
		FileSystem,
		Stream,
		ZipFile,
		WriteDelegate,
		JitStream,
		ZipOutputStream
	}

	/// <summary>
	/// Marked as flags: each member is a single bit and they can be combined, e.g. DOS | Windows =
	/// 3.
	/// </summary>
	[Flags]
	[ComVisible(true)]
	public enum ZipEntryTimestamp
	{
		None = 0,
		DOS = 1,
		Windows = 2,
		Unix = 4,
		InfoZip1 = 8
	}

	[ComVisible(true)]
	public enum ZipErrorAction
	{
		Throw,
		Skip,
		Retry,
		InvokeErrorEvent
	}
}

namespace Ionic.Zlib
{
	internal enum BlockState
	{
		NeedMore,
		BlockDone,
		FinishStarted,
		FinishDone
	}

	/// <summary>
	/// The named levels are aliases: None and Level0 are 0, BestSpeed is 1, Default is 6 and
	/// BestCompression is 9.
	/// </summary>
	[ComVisible(true)]
	public enum CompressionLevel
	{
		None = Level0,
		Level0 = 0,
		BestSpeed = Level1,
		Level1 = 1,
		Level2 = 2,
		Level3 = 3,
		Level4 = 4,
		Level5 = 5,
		Default = Level6,
		Level6 = 6,
		Level7 = 7,
		Level8 = 8,
		BestCompression = Level9,
		Level9 = 9
	}

	[ComVisible(true)]
	public enum CompressionMode
	{
		Compress,
		Decompress
	}

	[ComVisible(true)]
	public enum CompressionStrategy
	{
		Default,
		Filtered,
		HuffmanOnly
	}

	internal enum DeflateFlavor
	{
		Store,
		Fast,
		Slow
	}

	[ComVisible(true)]
	public enum FlushType
	{
		None,
		Partial,
		Sync,
		Full,
		Finish
	}

	[ComVisible(true)]
	public static class ZlibConstants
	{
		/// <summary>
		/// A 15-bit window means 2^15 = 32768 bytes of history, the largest zlib allows.
		/// </summary>
		public const int WindowBitsMax = 15;
		public const int WindowBitsDefault = WindowBitsMax;
		/// <summary>
		/// Return codes follow zlib's numbering, zero or positive for success or progress and
		/// negative for errors.
		/// </summary>
		public const int Z_OK = 0;
		public const int Z_STREAM_END = 1;
		public const int Z_NEED_DICT = 2;
		public const int Z_STREAM_ERROR = -2;
		public const int Z_DATA_ERROR = -3;
		public const int Z_BUF_ERROR = -5;
		/// <summary>
		/// Working buffer sizes are in bytes, with 16384 as the default and 1024 as the minimum
		/// constant.
		/// </summary>
		public const int WorkingBufferSizeDefault = 16384;
		public const int WorkingBufferSizeMin = 1024;
	}

	/// <summary>
	/// The three flavors use distinct values starting at 1950 rather than 0.
	/// </summary>
	internal enum ZlibStreamFlavor
	{
		ZLIB = 1950,
		DEFLATE = 1951,
		GZIP = 1952
	}
}
