using System.Runtime.InteropServices;

namespace SBSHA2
{
	/// <summary>State of a SHA-256 computation (FIPS 180-4).</summary>
	[ComVisible(true)]
	public struct TSHA256Context
	{
		public uint[] H;
		public byte[] Buffer;
		public int BufSize;
		public long Size;

		/// <summary>Sets the initial hash value and empties the buffer.</summary>
		public void Initialize()
		{
			H = new uint[] { 0x6a09e667, 0xbb67ae85, 0x3c6ef372, 0xa54ff53a, 0x510e527f, 0x9b05688c, 0x1f83d9ab, 0x5be0cd19 };
			Buffer = new byte[64];
			BufSize = 0;
			Size = 0;
		}
	}

	/// <summary>State of a SHA-512 computation (FIPS 180-4).</summary>
	[ComVisible(true)]
	public struct TSHA512Context
	{
		public ulong[] H;
		public byte[] Buffer;
		public int BufSize;
		public long Size;

		public void Initialize()
		{
			H = new ulong[] { 0x6a09e667f3bcc908, 0xbb67ae8584caa73b, 0x3c6ef372fe94f82b, 0xa54ff53a5f1d36f1,
				0x510e527fade682d1, 0x9b05688c2b3e6c1f, 0x1f83d9abfb41bd6b, 0x5be0cd19137e2179 };
			Buffer = new byte[128];
			BufSize = 0;
			Size = 0;
		}
	}
}
