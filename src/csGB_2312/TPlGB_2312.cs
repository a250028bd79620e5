using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csGB_2312
{
	/// <summary>GB 2312 as 94x94 codes 0x2121..0x777E (rows 1..87), read from code page 936.</summary>
	[ComVisible(true)]
	public class TPlGB_2312 : TPlTableCharset
	{
		public TPlGB_2312() { }
		public TPlGB_2312(int Shift) : base(Shift) { }
		public TPlGB_2312(bool NoInit) : base(NoInit) { }

		protected internal override TPlConversionTable GetConversionTable()
		{
			// The cache key must match the one dropped in FinalizeCharset.
			return TPlConversionTable.GetTable("gb-2312", Build);
		}

		internal static TPlConversionTable Build()
		{
			// Each byte counts from 0x21, so 0x2121 is row 1, column 1 and 0x777E is row 87,
			// column 94.
			return TPlConversionTable.FromEncoding(TPlConversionTable.GetSourceEncoding(936, "gb2312"), -1, 0x2121, 0x777E,
				delegate(int Code) { return TPlConversionTable.Bytes94(Code, 0x80, null); }, 0);
		}

		protected internal override void FinalizeCharset()
		{
			TPlConversionTable.DropTable("gb-2312");
		}

		public override TPlCharset.MetaClass GetMetaClass() { return MetaClass.instance; }

		[ComVisible(true)]
		public new class MetaClass : TPlTableCharset.MetaClass
		{
			protected internal MetaClass() { }
			public static new MetaClass Instance { get { return instance; } }
			internal static new readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlGB_2312); } }
			public override object @new() { return new TPlGB_2312(); }
			public override object @new(bool NoInit) { return new TPlGB_2312(NoInit); }
			public override object @new(int Shift) { return new TPlGB_2312(Shift); }
		}
	}
}
