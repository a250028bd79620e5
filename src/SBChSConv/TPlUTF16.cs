using System;
using System.IO;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace SBChSConv
{
	/// <summary>UTF-16, little-endian; code points above U+FFFF take a surrogate pair.</summary>
	[ComVisible(true)]
	public class TPlUTF16 : TPlCharset
	{
		public TPlUTF16() : base() { }
		public TPlUTF16(int Shift) : base(Shift) { }
		public TPlUTF16(bool NoInit) : base(NoInit) { }

		protected virtual bool IsBigEndian()
		{
			return false;
		}

		private void PutUnit(uint Unit)
		{
			// Units are written and read in the byte order of IsBigEndian, so TPlUTF16BE only
			// overrides that method.
			byte lo = (byte)Unit, hi = (byte)(Unit >> 8);
			Buffer.PutByte(IsBigEndian() ? hi : lo);
			Buffer.PutByte(IsBigEndian() ? lo : hi);
		}

		private int GetUnit(Stream Stream, ref bool Exists)
		{
			byte b1 = Buffer.GetByte(Stream, ref Exists);
			if (!Exists)
				return -1;
			byte b2 = Buffer.GetByte(Stream, ref Exists);
			if (!Exists)
			{
				// A single trailing byte is put back and reads as no character.
				Buffer.ReturnByte();
				return -1;
			}
			return IsBigEndian() ? (b1 << 8) | b2 : (b2 << 8) | b1;
		}

		protected internal override uint WriteFileHeader()
		{
			// The byte order mark comes out as FF FE here and as FE FF in the big-endian form.
			PutUnit(0xFEFF);
			return 2;
		}

		public override int ConvertFromUCS(uint Char)
		{
			// Code points from UCS_Count upward have no encoding, which gives -1.
			if (Char >= SBChSConvBase.__Global.UCS_Count)
				return -1;
			if (Char > 0xFFFF)
			{
				// For example, U+1F600 less 0x10000 is 0xF600, which gives the units D83D and
				// DE00.
				Char -= 0x10000;
				PutUnit(0xD800 | (Char >> 10));
				PutUnit(0xDC00 | (Char & 0x3FF));
				return 4;
			}
			PutUnit(Char);
			return 2;
		}

		/// <summary>
		/// Joins a surrogate pair into one code point; a lone surrogate is given as it is. The byte
		/// order mark gives 0xFFFF (nothing to write).
		/// </summary>
		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			bool Exists = false;
			Char = SBChSConvBase.__Global.UCSCharIllegal;
			int u = GetUnit(Stream, ref Exists);
			if (u < 0)
				return 0;
			Char = (uint)u;
			if (u >= 0xD800 && u <= 0xDBFF)
			{
				int u2 = GetUnit(Stream, ref Exists);
				if (u2 >= 0xDC00 && u2 <= 0xDFFF)
				{
					// The reverse of ConvertFromUCS: D83D followed by DE00 gives 0x10000 + (0x3D
					// << 10) + 0x200 = 0x1F600.
					Char = 0x10000 + (((uint)u - 0xD800) << 10) + ((uint)u2 - 0xDC00);
					return 4;
				}
				// A following unit that is not a low surrogate is put back so it is read next, and
				// the high surrogate counts as 2 bytes on its own.
				if (u2 >= 0)
					Buffer.ReturnBytes(2);
			}
			else if (u == 0xFEFF)
				Char = SBChSConvBase.__Global.UCSCharIgnore;
			return 2;
		}

		protected internal override string GetAliases()
		{
			// "utf-16" comes first and is therefore the name GetName returns.
			return "utf-16,utf-16le,unicode,ucs-2,csUnicode,iso-10646-ucs-2,unicodeFEFF,1200";
		}

		public override string GetCategory() { return "Unicode"; }
		public override string GetDescription() { return "Unicode (UTF-16LE)"; }
		public override TPlCharset.MetaClass GetMetaClass() { return MetaClass.instance; }

		[ComVisible(true)]
		public new class MetaClass : TPlCharset.MetaClass
		{
			protected internal MetaClass() { }
			public static new MetaClass Instance { get { return instance; } }
			internal static new readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlUTF16); } }
			public override object @new() { return new TPlUTF16(); }
			public override object @new(bool NoInit) { return new TPlUTF16(NoInit); }
			public override object @new(int Shift) { return new TPlUTF16(Shift); }
		}

		/// <summary>
		/// The static constructor registers the charset, so name lookup finds it only after the
		/// type has been used once.
		/// </summary>
		static TPlUTF16()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}
	}

	[ComVisible(true)]
	public class TPlUTF16BE : TPlUTF16
	{
		public TPlUTF16BE() : base() { }
		public TPlUTF16BE(int Shift) : base(Shift) { }
		public TPlUTF16BE(bool NoInit) : base(NoInit) { }

		protected override bool IsBigEndian()
		{
			return true;
		}

		protected internal override string GetAliases()
		{
			return "utf-16be,unicodeFFFE,1201";
		}

		public override string GetDescription() { return "Unicode (UTF-16BE)"; }
		public override TPlCharset.MetaClass GetMetaClass() { return MetaClass.instance; }

		[ComVisible(true)]
		public new class MetaClass : TPlUTF16.MetaClass
		{
			protected internal MetaClass() { }
			public static new MetaClass Instance { get { return instance; } }
			internal static new readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlUTF16BE); } }
			public override object @new() { return new TPlUTF16BE(); }
			public override object @new(bool NoInit) { return new TPlUTF16BE(NoInit); }
			public override object @new(int Shift) { return new TPlUTF16BE(Shift); }
		}

		static TPlUTF16BE()
		{
			SBChSConvBase.__Global.RegisterCharset(MetaClass.Instance);
		}
	}
}
