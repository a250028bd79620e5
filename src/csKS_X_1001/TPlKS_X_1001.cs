using System;
using System.Runtime.InteropServices;
using SBChSConvBase;

namespace csKS_X_1001
{
	/// <summary>KS X 1001 as 94x94 codes 0x2121..0x7E7E, read from code page 949.</summary>
	[ComVisible(true)]
	public class TPlKS_X_1001 : TPlTableCharset
	{
		public TPlKS_X_1001() { }
		public TPlKS_X_1001(int Shift) : base(Shift) { }
		public TPlKS_X_1001(bool NoInit) : base(NoInit) { }

		protected internal override TPlConversionTable GetConversionTable()
		{
			// Shared under this name, which FinalizeCharset drops by the same name.
			return TPlConversionTable.GetTable("ks-x-1001", Build);
		}

		internal static TPlConversionTable Build()
		{
			// Each code is read as a byte pair with both halves plus 0x80 (0x3021 as B0 A1). Code
			// page 949 extends EUC-KR and keeps those pairs.
			return TPlConversionTable.FromEncoding(TPlConversionTable.GetSourceEncoding(949, "ks_c_5601-1987", 51949), -1, 0x2121, 0x7E7E,
				delegate(int Code) { return TPlConversionTable.Bytes94(Code, 0x80, null); }, 0);
		}

		protected internal override void FinalizeCharset()
		{
			TPlConversionTable.DropTable("ks-x-1001");
		}

		public override TPlCharset.MetaClass GetMetaClass() { return MetaClass.instance; }

		[ComVisible(true)]
		public new class MetaClass : TPlTableCharset.MetaClass
		{
			protected internal MetaClass() { }
			public static new MetaClass Instance { get { return instance; } }
			internal static new readonly MetaClass instance = new MetaClass();
			public override Type ActualType { get { return typeof(TPlKS_X_1001); } }
			public override object @new() { return new TPlKS_X_1001(); }
			public override object @new(bool NoInit) { return new TPlKS_X_1001(NoInit); }
			public override object @new(int Shift) { return new TPlKS_X_1001(Shift); }
		}
	}
}
