using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csGBK
{
	/// <summary>The two-byte codes of GBK (code page 936) outside the GB 2312 area (lead and trail bytes 0xA1..0xFE).</summary>
	[ComVisible(true)]
	public class TPlGBKData : TPlTableCharset
	{
		public TPlGBKData() { }
		public TPlGBKData(int Shift) : base(Shift) { }
		public TPlGBKData(bool NoInit) : base(NoInit) { }

		protected internal override TPlConversionTable GetConversionTable()
		{
			// The table is cached under "gbk-data". FinalizeCharset drops the same key, so the two
			// names must match.
			return TPlConversionTable.GetTable("gbk-data", Build);
		}

		internal static TPlConversionTable Build()
		{
			return TPlConversionTable.FromEncoding(TPlConversionTable.GetSourceEncoding(936, "gbk"), -1, 0x8140, 0xFEFE,
				delegate(int Code)
				{
					// Skipped codes are trail bytes below 0x40, 0x7F and 0xFF, and the GB 2312
					// block (lead 0xA1..0xF7 with trail from 0xA1). For example, 0xB0A1 is skipped
					// and 0x8140 is kept.
					int c1 = Code >> 8, c2 = Code & 0xFF;
					if (c2 < 0x40 || c2 == 0x7F || c2 == 0xFF || (c1 >= 0xA1 && c1 <= 0xF7 && c2 >= 0xA1))
						return null;
					return TPlConversionTable.BytesOfCode(Code);
				}, 0);
		}

		protected internal override void FinalizeCharset()
		{
			TPlConversionTable.DropTable("gbk-data");
		}

		public override TPlCharset.MetaClass GetMetaClass() { return MetaClass.instance; }

		[ComVisible(true)]
		public new class MetaClass : TPlTableCharset.MetaClass
		{
			protected internal MetaClass() { }
			public static new MetaClass Instance { get { return instance; } }
			internal static new readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlGBKData); } }
			public override object @new() { return new TPlGBKData(); }
			public override object @new(bool NoInit) { return new TPlGBKData(NoInit); }
			public override object @new(int Shift) { return new TPlGBKData(Shift); }
		}
	}
}
