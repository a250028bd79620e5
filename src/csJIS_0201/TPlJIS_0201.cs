using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csJIS_0201
{
	/// <summary>JIS X 0201: ASCII and the half-width katakana at 0xA1..0xDF.</summary>
	[ComVisible(true)]
	public class TPlJIS_0201 : TPlTableCharset
	{
		public TPlJIS_0201() { }
		public TPlJIS_0201(int Shift) : base(Shift) { }
		public TPlJIS_0201(bool NoInit) : base(NoInit) { }

		protected internal override TPlConversionTable GetConversionTable()
		{
			// The cache key must match the one dropped in FinalizeCharset.
			return TPlConversionTable.GetTable("jis-x-0201", Build);
		}

		internal static TPlConversionTable Build()
		{
			// The code range 0xA1..0xDF holds 63 half-width katakana codes.
			return TPlConversionTable.FromEncoding(TPlConversionTable.GetSourceEncoding(932, "shift_jis"), 0x7F, 0xA1, 0xDF,
				TPlConversionTable.BytesOfCode, 0x3F);
		}

		protected internal override void FinalizeCharset()
		{
			TPlConversionTable.DropTable("jis-x-0201");
		}

		public override TPlCharset.MetaClass GetMetaClass() { return MetaClass.instance; }

		[ComVisible(true)]
		public new class MetaClass : TPlTableCharset.MetaClass
		{
			protected internal MetaClass() { }
			public static new MetaClass Instance { get { return instance; } }
			internal static new readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlJIS_0201); } }
			public override object @new() { return new TPlJIS_0201(); }
			public override object @new(bool NoInit) { return new TPlJIS_0201(NoInit); }
			public override object @new(int Shift) { return new TPlJIS_0201(Shift); }
		}
	}
}
