/*
 * Describes ISO-2022-JP-2 to the ISO 2022 base as eight charsets, each in its own group, adding
 * JIS 0212, GB 2312 and KS X 1001 to the Japanese sets. Three arrays run parallel by index: ctk
 * gives the class, ctl the shift and ctm the escape string. The charset and group counts both
 * return 8, their length. Unlike the ISO-2022-JP class, this one also overrides GetCharsetShift,
 * and the static constructor fills all three arrays before registering.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;
namespace SBChSCJK
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TPlISO_2022_JP_2 : SBChSCJK.TPlCustomISO_2022Charset
	{
		static readonly private SBChSConvBase.TPlCharset.MetaClass[] ctk;
		static readonly private int[] ctl;
		static readonly private String[] ctm;
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SBChSCJK.TPlCustomISO_2022Charset.MetaClass
		{
			protected internal MetaClass() 
			{}
			public override Type ActualType
			{
				get
				{
					return typeof(SBChSCJK.TPlISO_2022_JP_2);
				}
			}
			public override Object @new(int Shift)
			{
				return new TPlISO_2022_JP_2(Shift);
			}
			public override Object @new(bool NoInit)
			{
				return new TPlISO_2022_JP_2(NoInit);
			}
			public override Object @new()
			{
				return new TPlISO_2022_JP_2();
			}
			public static TPlISO_2022_JP_2.MetaClass Instance
			{get
				{
					return instance;
				}}
			internal static readonly TPlISO_2022_JP_2.MetaClass instance = new TPlISO_2022_JP_2.MetaClass();
		}
		static TPlISO_2022_JP_2()
		{
// JIS 0201 appears at indexes 1 and 2 and JIS 0208 at indexes 3 and 4; each pair is told apart by
// its entries in ctl and ctm.
ctk = new SBChSConvBase.TPlCharset.MetaClass[]{SBChSConvBase.TPlASCII.MetaClass.Instance,
		csJIS_0201.TPlJIS_0201.MetaClass.Instance,
		csJIS_0201.TPlJIS_0201.MetaClass.Instance,
		csJIS_0208.TPlJIS_0208.MetaClass.Instance,
		csJIS_0208.TPlJIS_0208.MetaClass.Instance,
		csJIS_0212.TPlJIS_0212.MetaClass.Instance,
		csGB_2312.TPlGB_2312.MetaClass.Instance,
		csKS_X_1001.TPlKS_X_1001.MetaClass.Instance};
// Only index 1 has a nonzero shift, -128; this shift and its escape string are all that separate
// it from index 2.
ctl = new int[]{0,
		-128,
		0,
		0,
		0,
		0,
		0,
		0};
ctm = new String[]{"\x1B(B",
		"\x1B(I",
		"\x1B(J",
		"\x1B$B",
		"\x1B$@",
		"\x1B$(D",
		"\x1B$A",
		"\x1B$(C"};
			SBChSConvBase.__Global.RegisterCharset(TPlISO_2022_JP_2.MetaClass.Instance);
		}
		protected internal override String GetAliases()
		{
			return "iso-2022-jp-2,csISO2022JP_2";
		}
		protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return ctk[Index];
		}
		protected internal override int GetCharsetShift(int Index)
		{
			int result;
			result = ctl[Index];
			return result;
		}
		protected internal override int GetCharsetsCount()
		{
			// Must stay equal to the length of ctk, ctl and ctm, since each is indexed directly.
			return 8;
		}
		protected internal override int GetCharsetGroup(int Index)
		{
			// Identity mapping, so the group count of 8 matches the charset count.
			int result;
			result = Index;
			return result;
		}
		protected internal override int GetGroupsCount()
		{
			return 8;
		}
		protected internal override String GetGroupShiftString(int GroupIndex)
		{
			return ctm[GroupIndex];
		}
		public override String GetCategory()
		{
			return "Japanese";
		}
		public override String GetDescription()
		{
			return "Japanese (ISO-2022-JP-2)";
		}
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlISO_2022_JP_2.MetaClass.instance;
		}
		public TPlISO_2022_JP_2() : base()
		{}
		public TPlISO_2022_JP_2(bool NoInit) : base(NoInit)
		{}
		public TPlISO_2022_JP_2(int Shift) : base(Shift)
		{}
	}
}
