/*
 * Defines the GBK mixed charset as a fixed table of three component sets: ASCII, GBK data and GB
 * 2312. The mixed-charset base reads this table by index through GetCharsetClass, GetCharsetShift
 * and GetCharsetsCount. The static constructor fills both tables and only then registers the meta
 * class, so registration never sees them empty. The meta class builds instances for each of the
 * three constructor forms.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;
namespace SBChSCJK
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TPlGBK : SBChSConvBase.TPlMixedCharset
	{
		/// <summary>
		/// Component classes, parallel by index with cto; its length has to match the count from
		/// GetCharsetsCount.
		/// </summary>
		static readonly private SBChSConvBase.TPlCharset.MetaClass[] ctn;
		static readonly private int[] cto;
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SBChSConvBase.TPlMixedCharset.MetaClass
		{
			protected internal MetaClass() 
			{}
			public override Type ActualType
			{
				get
				{
					return typeof(SBChSCJK.TPlGBK);
				}
			}
			public override Object @new(bool NoInit)
			{
				return new TPlGBK(NoInit);
			}
			public override Object @new(int Shift)
			{
				return new TPlGBK(Shift);
			}
			public override Object @new()
			{
				return new TPlGBK();
			}
			public static TPlGBK.MetaClass Instance
			{get
				{
					return instance;
				}}
			internal static readonly TPlGBK.MetaClass instance = new TPlGBK.MetaClass();
		}
		static TPlGBK()
		{
ctn = new SBChSConvBase.TPlCharset.MetaClass[]{SBChSConvBase.TPlASCII.MetaClass.Instance,
		csGBK.TPlGBKData.MetaClass.Instance,
		csGB_2312.TPlGB_2312.MetaClass.Instance};
// Index 2, GB 2312, gets shift 0x80, while ASCII and GBK data get 0.
cto = new int[]{0,
		0,
		0x80};
			SBChSConvBase.__Global.RegisterCharset(TPlGBK.MetaClass.Instance);
		}
		protected internal override String GetAliases()
		{
			return "gbk,gb2312,chinese,cn-gb,csgb2312,csgb231280,csiso58,gb231280,gb_2312-80,gb2312-80,iso-ir-58,cp936,936";
		}
		protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return ctn[Index];
		}
		protected internal override int GetCharsetsCount()
		{
			// Hard-coded, so it must stay equal to the lengths of ctn and cto; an index past them
			// throws when either array is read.
			return 3;
		}
		protected internal override int GetCharsetShift(int Index)
		{
			int result;
			// Reads the shift straight from cto, so any index from 0 to 2 is valid.
			result = cto[Index];
			return result;
		}
		public override String GetCategory()
		{
			return "Chinese";
		}
		public override String GetDescription()
		{
			return "Chinese Simplified (GBK/GB2312)";
		}
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlGBK.MetaClass.instance;
		}
		public TPlGBK() : base()
		{}
		public TPlGBK(int Shift) : base(Shift)
		{}
		public TPlGBK(bool NoInit) : base(NoInit)
		{}
	}
}
