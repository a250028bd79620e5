using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csJIS_0208
{
	/// <summary>JIS X 0208 as 94x94 codes 0x2121..0x7E7E (8-bit form with a shift of 0x80).</summary>
	[ComVisible(true)]
	public class TPlJIS_0208 : TPlTableCharset
	{
		public TPlJIS_0208() { }
		public TPlJIS_0208(int Shift) : base(Shift) { }
		public TPlJIS_0208(bool NoInit) : base(NoInit) { }

		protected internal override TPlConversionTable GetConversionTable()
		{
			// The table is shared under this name, and TPlShiftJISData fetches it by the same name
			// with Build, so the two must stay in step.
			return TPlConversionTable.GetTable("jis-x-0208", Build);
		}

		internal static TPlConversionTable Build()
		{
			// Each code is looked up as EUC-JP bytes with 0x80 added to both halves, so 0x3021 is
			// read as B0 A1.
			return TPlConversionTable.FromEncoding(TPlConversionTable.GetSourceEncoding(51932, "euc-jp"), -1, 0x2121, 0x7E7E,
				delegate(int Code) { return TPlConversionTable.Bytes94(Code, 0x80, null); }, 0);
		}

		protected internal override void FinalizeCharset()
		{
			TPlConversionTable.DropTable("jis-x-0208");
		}

		public override TPlCharset.MetaClass GetMetaClass() { return MetaClass.instance; }

		[ComVisible(true)]
		public new class MetaClass : TPlTableCharset.MetaClass
		{
			protected internal MetaClass() { }
			public static new MetaClass Instance { get { return instance; } }
			internal static new readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlJIS_0208); } }
			public override object @new() { return new TPlJIS_0208(); }
			public override object @new(bool NoInit) { return new TPlJIS_0208(NoInit); }
			public override object @new(int Shift) { return new TPlJIS_0208(Shift); }
		}
	}
}
