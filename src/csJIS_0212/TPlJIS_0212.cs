using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csJIS_0212
{
	/// <summary>
	/// JIS X 0212 as 94x94 codes 0x2121..0x7E7E, read from EUC-JP three-byte codes (0x8F, then the
	/// code with 0x80 added): from code page 20932 where the system has it, else from the C
	/// library's iconv.
	/// </summary>
	[ComVisible(true)]
	public class TPlJIS_0212 : TPlTableCharset
	{
		public TPlJIS_0212() { }
		public TPlJIS_0212(int Shift) : base(Shift) { }
		public TPlJIS_0212(bool NoInit) : base(NoInit) { }

		/// <summary>
		/// Shared under this name, which FinalizeCharset drops.
		/// </summary>
		protected internal override TPlConversionTable GetConversionTable()
		{
			return TPlConversionTable.GetTable("jis-x-0212", Build);
		}

		internal static TPlConversionTable Build()
		{
			// Three EUC-JP bytes: 0x8F, then both halves plus 0x80, so 0x3021 is read as 8F B0 A1.
			Func<int, byte[]> BytesOf = delegate(int Code) { return TPlConversionTable.Bytes94(Code, 0x80, new byte[] { 0x8F }); };
			System.Text.Encoding enc = TPlConversionTable.GetSourceEncoding(20932);
			if (enc != null)
				return TPlConversionTable.FromEncoding(enc, -1, 0x2121, 0x7E7E, BytesOf, 0);
			IntPtr cd = IntPtr.Zero;
			try
			{
				// UTF-16LE keeps a byte order mark out of the output, and Encoding.Unicode reads
				// the same byte order.
				cd = iconv_open("UTF-16LE", "EUC-JP");
			}
			catch (Exception)
			{
				// No C library iconv here: the table stays empty.
			}
			// iconv_open gives (iconv_t)-1 when it has no such conversion. Zero is the value cd
			// keeps when the call threw.
			if (cd == IntPtr.Zero || cd == new IntPtr(-1))
				return TPlConversionTable.FromDecoder(null, -1, 0x2121, 0x7E7E, BytesOf, 0);
			// cd is closed once FromDecoder returns, so the delegate must not be used after that.
			try
			{
				return TPlConversionTable.FromDecoder(delegate(byte[] b) { return IconvDecode(cd, b); }, -1, 0x2121, 0x7E7E, BytesOf, 0);
			}
			finally
			{
				iconv_close(cd);
			}
		}

		private static string IconvDecode(IntPtr cd, byte[] Src)
		{
			// Sixteen output bytes are eight UTF-16 units, more than the one character a single
			// code gives.
			IntPtr inBuf = Marshal.AllocHGlobal(Src.Length), outBuf = Marshal.AllocHGlobal(16);
			try
			{
				Marshal.Copy(Src, 0, inBuf, Src.Length);
				IntPtr inPtr = inBuf, outPtr = outBuf;
				UIntPtr inLeft = new UIntPtr((uint)Src.Length), outLeft = new UIntPtr(16u);
				// Null pointers reset the descriptor's shift state, so a code that failed before
				// cannot affect this one.
				iconv(cd, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
				// A code without a character, or one that iconv stops inside, gives null.
				if (iconv(cd, ref inPtr, ref inLeft, ref outPtr, ref outLeft) == new IntPtr(-1) || inLeft.ToUInt32() != 0)
					return null;
				// outLeft counts the unused bytes: one BMP character leaves 14, so res holds 2
				// bytes.
				byte[] res = new byte[16 - (int)outLeft.ToUInt32()];
				Marshal.Copy(outBuf, res, 0, res.Length);
				return System.Text.Encoding.Unicode.GetString(res);
			}
			finally
			{
				Marshal.FreeHGlobal(inBuf);
				Marshal.FreeHGlobal(outBuf);
			}
		}

		[DllImport("libc", SetLastError = true)]
		private static extern IntPtr iconv_open(string ToCode, string FromCode);

		[DllImport("libc", SetLastError = true)]
		private static extern IntPtr iconv(IntPtr cd, ref IntPtr InBuf, ref UIntPtr InLeft, ref IntPtr OutBuf, ref UIntPtr OutLeft);

		/// <summary>
		/// This overload exists for the reset call, which passes four null pointers.
		/// </summary>
		[DllImport("libc", EntryPoint = "iconv")]
		private static extern IntPtr iconv(IntPtr cd, IntPtr InBuf, IntPtr InLeft, IntPtr OutBuf, IntPtr OutLeft);

		[DllImport("libc")]
		private static extern int iconv_close(IntPtr cd);

		protected internal override void FinalizeCharset()
		{
			TPlConversionTable.DropTable("jis-x-0212");
		}

		public override TPlCharset.MetaClass GetMetaClass() { return MetaClass.instance; }

		[ComVisible(true)]
		public new class MetaClass : TPlTableCharset.MetaClass
		{
			protected internal MetaClass() { }
			public static new MetaClass Instance { get { return instance; } }
			internal static new readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlJIS_0212); } }
			public override object @new() { return new TPlJIS_0212(); }
			public override object @new(bool NoInit) { return new TPlJIS_0212(NoInit); }
			public override object @new(int Shift) { return new TPlJIS_0212(Shift); }
		}
	}
}
