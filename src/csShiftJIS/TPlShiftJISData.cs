using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csShiftJIS
{
	/// <summary>The Shift_JIS (code page 932) codes that the JIS X 0208 mapping of TPlShiftJISCode does not give: ASCII, half-width katakana and the vendor rows.</summary>
	[ComVisible(true)]
	public class TPlShiftJISData : TPlTableCharset
	{
		public TPlShiftJISData() { }
		public TPlShiftJISData(int Shift) : base(Shift) { }
		public TPlShiftJISData(bool NoInit) : base(NoInit) { }

		protected internal override TPlConversionTable GetConversionTable()
		{
			return TPlConversionTable.GetTable("shift-jis-data", Build);
		}

		internal static TPlConversionTable Build()
		{
			// Codes with no character fall back to 0x3F, the '?' the tests expect from
			// WritesDefaultChar.
			TPlConversionTable t = TPlConversionTable.FromEncoding(TPlConversionTable.GetSourceEncoding(932, "shift_jis"), 0x7F, 0xA1, 0xFCFC,
				delegate(int Code)
				{
					int c1 = Code >> 8, c2 = Code & 0xFF;
					// A single byte stands alone only up to 0xDF. 0xE0 to 0xFF alone give null.
					if (Code <= 0xFF)
						return Code <= 0xDF ? TPlConversionTable.BytesOfCode(Code) : null;
					// Lead bytes are 0x81 to 0x9F or 0xE0 and up, and trail bytes are 0x40 to 0xFC
					// without 0x7F. Any other pair has no code.
					if (c1 < 0x81 || (c1 > 0x9F && c1 < 0xE0) || c2 < 0x40 || c2 == 0x7F || c2 > 0xFC)
						return null;
					return TPlConversionTable.BytesOfCode(Code);
				}, 0x3F);
			// Codes that TPlShiftJISCode turns into JIS X 0208 with the same character are left to it.
			TPlConversionTable jis = TPlConversionTable.GetTable("jis-x-0208", csJIS_0208.TPlJIS_0208.Build);
			SBChSCJK.TPlShiftJISCode conv = new SBChSCJK.TPlShiftJISCode(true);
			for (int i = 0; i < t.ToUCS.Length; i++)
			{
				int code = t.MinCode + i;
				// Single bytes and codes without a character are kept as they are.
				if (code <= 0xFF || t.ToUCS[i] == 0)
					continue;
				int c1 = code >> 8, c2 = code & 0xFF;
				// The pair is converted in place. The range check below skips results that do not
				// fit two bytes.
				conv.ConvertTo(ref c1, ref c2);
				if (c1 >= 0 && c1 <= 0xFF && c2 >= 0 && c2 <= 0xFF && jis.CodeToUCS((c1 << 8) | c2) == t.ToUCS[i])
					t.ToUCS[i] = 0;
			}
			return new TPlConversionTable(t.MaxDirectMapped, t.MinCode, t.ToUCS, t.DefaultChar, null);
		}

		protected internal override void FinalizeCharset()
		{
			TPlConversionTable.DropTable("shift-jis-data");
		}

		public override TPlCharset.MetaClass GetMetaClass() { return MetaClass.instance; }

		[ComVisible(true)]
		public new class MetaClass : TPlTableCharset.MetaClass
		{
			protected internal MetaClass() { }
			public static new MetaClass Instance { get { return instance; } }
			internal static new readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlShiftJISData); } }
			public override object @new() { return new TPlShiftJISData(); }
			public override object @new(bool NoInit) { return new TPlShiftJISData(NoInit); }
			public override object @new(int Shift) { return new TPlShiftJISData(Shift); }
		}
	}
}
