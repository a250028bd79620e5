using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SBChSConvBase
{
	/// <summary>
	/// A one- or two-byte charset driven by a TPlConversionTable. On a byte sequence that has no
	/// character it returns the bytes to the buffer and gives 0 with U+FFFD, so that a mixed
	/// charset can let the next table try them.
	/// </summary>
	[ComVisible(true)]
	public class TPlTableCharset : TPlCharset
	{
		protected internal TPlConversionTable fTable;

		public TPlTableCharset()
		{
			// GetConversionTable is virtual and runs before the subclass constructor body, so an
			// override must not depend on fields that body sets.
			fTable = GetConversionTable();
		}

		public TPlTableCharset(int Shift) : base(Shift)
		{
			fTable = GetConversionTable();
		}

		public TPlTableCharset(bool NoInit) : base(NoInit)
		{
			// With NoInit, fTable stays null until a subclass sets it.
			if (!NoInit)
				fTable = GetConversionTable();
		}

		protected internal virtual TPlConversionTable GetConversionTable()
		{
			return __Global.cNilConvTable;
		}

		/// <summary>The code of Char with the shift applied, or -1.</summary>
		private int ShiftedCode(uint Char)
		{
			int code = fTable.UCSToCode(Char);
			if (code < 0)
				return -1;
			if (code > 0xFF)
			{
				// The shift is applied to each byte separately. Bit 0x10000 marks a two-byte
				// result, so it is still written as two bytes when the shifted lead byte is small.
				// For example, code 0x3021 with shift 0x80 gives 0x1B0A1.
				int c1 = (code >> 8) + fShift, c2 = (code & 0xFF) + fShift;
				if (c1 < 0 || c1 > 0xFF || c2 < 0 || c2 > 0xFF)
					return -1;
				return (c1 << 8) | c2 | 0x10000;
			}
			code += fShift;
			// A byte pushed out of 0..0xFF by the shift means the character has no code.
			return code < 0 || code > 0xFF ? -1 : code;
		}

		public override bool CanConvert(uint Char)
		{
			return ShiftedCode(Char) >= 0;
		}

		/// <summary>Falls back on the table's best-fit entries when Char itself has no code.</summary>
		public override int ConvertFromUCS(uint Char)
		{
			int code = ShiftedCode(Char);
			if (code < 0)
			{
				// The best-fit code is used without the shift. It is at most 0xFFFF, so it is
				// always written as one byte.
				code = fTable.BestFit(Char);
				if (code < 0)
					return -1;
			}
			if (code > 0xFFFF)
			{
				Buffer.PutByte((byte)(code >> 8));
				Buffer.PutByte((byte)code);
				return 2;
			}
			Buffer.PutByte((byte)code);
			return 1;
		}

		public override int ConvertToUCS(Stream Stream, out uint Char)
		{
			Char = __Global.UCSCharIllegal;
			bool Exists = false;
			// Subtracting the shift undoes the shift added on writing.
			int c1 = Buffer.GetByte(Stream, ref Exists) - fShift;
			if (!Exists)
				return 0;
			if (c1 >= 0 && c1 <= 0xFF && fTable.Prefixes[c1])
			{
				int c2 = Buffer.GetByte(Stream, ref Exists) - fShift;
				if (!Exists)
				{
					// The lead byte is given back, so the pair can be read again once more input
					// is available.
					Buffer.ReturnByte();
					return 0;
				}
				if (c2 >= 0 && c2 <= 0xFF)
					Char = fTable.CodeToUCS((c1 << 8) | c2);
				if (Char != __Global.UCSCharIllegal)
					return 2;
				// Both bytes go back and Char stays U+FFFD, so the next table of a mixed charset
				// can try them.
				Buffer.ReturnBytes(2);
				return 0;
			}
			if (c1 >= 0 && c1 <= 0xFF)
				Char = fTable.CodeToUCS(c1);
			if (Char != __Global.UCSCharIllegal)
				return 1;
			Buffer.ReturnByte();
			return 0;
		}

		public override int WriteDefaultChar()
		{
			// DefaultChar is a code, so it is turned into a code point and written through
			// ConvertFromUCS, which applies the shift. Zero falls back to the base default.
			return fTable.DefaultChar != 0 ? ConvertFromUCS(fTable.CodeToUCS(fTable.DefaultChar)) : base.WriteDefaultChar();
		}

		public override TPlCharset.MetaClass GetMetaClass()
		{
			return MetaClass.instance;
		}

		[ComVisible(true)]
		public new class MetaClass : TPlCharset.MetaClass
		{
			protected internal MetaClass() { }
			internal static new readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlTableCharset); } }
			public override object @new() { return new TPlTableCharset(); }
			public override object @new(bool NoInit) { return new TPlTableCharset(NoInit); }
			public override object @new(int Shift) { return new TPlTableCharset(Shift); }
		}
	}

	/// <summary>US-ASCII; code points it lacks may be written as a near letter (best fit).</summary>
	[ComVisible(true)]
	public class TPlASCII : TPlTableCharset
	{
		static TPlASCII()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}

		public TPlASCII() { }
		public TPlASCII(int Shift) : base(Shift) { }
		public TPlASCII(bool NoInit) : base(NoInit) { }

		protected internal override TPlConversionTable GetConversionTable()
		{
			return TPlConversionTable.GetTable("us-ascii", delegate
			{
				// Codes 0..0x7F are their own code points and there is no table. '?' is the
				// default code.
				return new TPlConversionTable(0x7F, 0, null, 0x3F, __Global.ASCIIAdditionalFromUCS);
			});
		}

		protected internal override string GetAliases()
		{
			return "us-ascii,ascii,us,iso-ir-6,ansi_x3.4-1968,ansi_x3.4-1986,iso646-us,cp367,ibm367,csASCII,646,20127";
		}

		public override string GetCategory() { return "Latin"; }
		public override string GetDescription() { return "US-ASCII"; }
		public override TPlCharset.MetaClass GetMetaClass() { return MetaClass.instance; }

		[ComVisible(true)]
		public new class MetaClass : TPlTableCharset.MetaClass
		{
			protected internal MetaClass() { }
			public static new MetaClass Instance { get { return instance; } }
			internal static new readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlASCII); } }
			public override object @new() { return new TPlASCII(); }
			public override object @new(bool NoInit) { return new TPlASCII(NoInit); }
			public override object @new(int Shift) { return new TPlASCII(Shift); }
		}
	}

	[ComVisible(true)]
	public class TPlISO_8859_1 : TPlTableCharset
	{
		static TPlISO_8859_1()
		{
			__Global.RegisterCharset(MetaClass.Instance);
		}

		public TPlISO_8859_1() { }
		public TPlISO_8859_1(int Shift) : base(Shift) { }
		public TPlISO_8859_1(bool NoInit) : base(NoInit) { }

		protected internal override TPlConversionTable GetConversionTable()
		{
			return __Global.ISO_8859_1ConversionTable;
		}

		protected internal override string GetAliases()
		{
			return "iso-8859-1,iso8859-1,iso_8859-1,iso_8859-1:1987,iso-ir-100,latin1,l1,cp819,ibm819,csISOLatin1,28591";
		}

		public override string GetCategory() { return "Latin"; }
		public override string GetDescription() { return "Western European (ISO-8859-1)"; }
		public override TPlCharset.MetaClass GetMetaClass() { return MetaClass.instance; }

		[ComVisible(true)]
		public new class MetaClass : TPlTableCharset.MetaClass
		{
			protected internal MetaClass() { }
			public static new MetaClass Instance { get { return instance; } }
			internal static new readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlISO_8859_1); } }
			public override object @new() { return new TPlISO_8859_1(); }
			public override object @new(bool NoInit) { return new TPlISO_8859_1(NoInit); }
			public override object @new(int Shift) { return new TPlISO_8859_1(Shift); }
		}
	}

	public partial class TPlMixedCharset
	{
		public TPlMixedCharset(int Shift) : base(Shift)
		{
			FCount = GetCharsetsCount();
			for (var I = 0; I <= FCount - 1; I += 1)
				FCharsets[I] = (TPlCharset)GetCharsetClass(I).@new(GetCharsetShift(I));
		}
	}
}
