/*
 * Holds working state for HMAC over MD5, SHA-1, SHA-256 and SHA-512. A default struct has null
 * arrays, so Initialize must run first; it only allocates arrays and leaves counters unchanged.
 */
namespace SBHMAC
{
	using System;
	using System.Runtime.InteropServices;

	[ComVisible(true)]
	public struct TMACMD5Context
	{
		public byte[] NKey;
		public byte[] iKey;
		public byte[] oKey;
		public uint Size;
		public byte[] Buffer;
		public uint BufSize;
		public uint A;
		public uint B;
		public uint C;
		public uint D;

		public void Initialize()
		{
			NKey = new byte[64];
			iKey = new byte[64];
			// 80 is the 64-byte block plus 16, the MD5 digest length.
			oKey = new byte[80];
			Buffer = new byte[64];
		}
	}

	[ComVisible(true)]
	public struct TMACSHA1Context
	{
		public byte[] NKey;
		public byte[] iKey;
		public byte[] oKey;
		public uint Size;
		public byte[] Buffer;
		public uint BufSize;
		public uint A;
		public uint B;
		public uint C;
		public uint D;
		public uint E;

		public void Initialize()
		{
			NKey = new byte[64];
			iKey = new byte[64];
			// 84 is the 64-byte block plus 20, the SHA-1 digest length.
			oKey = new byte[84];
			Buffer = new byte[64];
		}
	}

	[ComVisible(true)]
	public struct TMACSHA256Context
	{
		public byte[] oKey;
		public SBSHA2.TSHA256Context Ctx;

		public void Initialize()
		{
			oKey = new byte[64];
			// Ctx is a field, so this initializes the stored context in place.
			Ctx.Initialize();
		}
	}

	[ComVisible(true)]
	public struct TMACSHA512Context
	{
		public byte[] oKey;
		public SBSHA2.TSHA512Context Ctx;

		public void Initialize()
		{
			// SHA-512 uses 128-byte blocks, twice the others.
			oKey = new byte[128];
			Ctx.Initialize();
		}
	}
}
