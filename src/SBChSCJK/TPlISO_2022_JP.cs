/*
 * Describes ISO-2022-JP to the ISO 2022 base as four charsets, each in its own group, with one
 * escape string per group. cti and ctj are parallel arrays indexed the same way. The charset count
 * and the group count both return 4, their length. The static constructor fills both arrays before
 * registering the meta class.
 */
using System;
using System.Runtime.InteropServices;
using SBChSConvBase;
namespace SBChSCJK
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
	public class TPlISO_2022_JP : SBChSCJK.TPlCustomISO_2022Charset
	{
		static readonly private SBChSConvBase.TPlCharset.MetaClass[] cti;
		static readonly private String[] ctj;
		[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
		public new class MetaClass : SBChSCJK.TPlCustomISO_2022Charset.MetaClass
		{
			protected internal MetaClass() 
			{}
			public override Type ActualType
			{
				get
				{
					return typeof(SBChSCJK.TPlISO_2022_JP);
				}
			}
			public override Object @new(int Shift)
			{
				return new TPlISO_2022_JP(Shift);
			}
			public override Object @new(bool NoInit)
			{
				return new TPlISO_2022_JP(NoInit);
			}
			public override Object @new()
			{
				return new TPlISO_2022_JP();
			}
			public static TPlISO_2022_JP.MetaClass Instance
			{get
				{
					return instance;
				}}
			internal static readonly TPlISO_2022_JP.MetaClass instance = new TPlISO_2022_JP.MetaClass();
		}
		static TPlISO_2022_JP()
		{
// Indexes 2 and 3 both use JIS 0208 and differ only in their escape string in ctj.
cti = new SBChSConvBase.TPlCharset.MetaClass[]{SBChSConvBase.TPlASCII.MetaClass.Instance,
		csJIS_0201.TPlJIS_0201.MetaClass.Instance,
		csJIS_0208.TPlJIS_0208.MetaClass.Instance,
		csJIS_0208.TPlJIS_0208.MetaClass.Instance};
ctj = new String[]{"\x1B(B",
		"\x1B(J",
		"\x1B$B",
		"\x1B$@"};
			SBChSConvBase.__Global.RegisterCharset(TPlISO_2022_JP.MetaClass.Instance);
		}
		protected internal override String GetAliases()
		{
			return "iso-2022-jp,csISO2022JP,_iso-2022-jp$SIO,_iso-2022-jp$ESC,50221,50222,50220";
		}
		protected internal override SBChSConvBase.TPlCharset.MetaClass GetCharsetClass(int Index)
		{
			return cti[Index];
		}
		protected internal override int GetCharsetsCount()
		{
			// Must stay equal to the lengths of cti and ctj, since both are indexed directly.
			return 4;
		}
		/// <summary>
		/// Identity mapping: charset i belongs to group i, so GetGroupShiftString(i) gives the
		/// escape for charset i.
		/// </summary>
		protected internal override int GetCharsetGroup(int Index)
		{
			int result;
			result = Index;
			return result;
		}
		protected internal override int GetGroupsCount()
		{
			return 4;
		}
		protected internal override String GetGroupShiftString(int GroupIndex)
		{
			return ctj[GroupIndex];
		}
		public override String GetCategory()
		{
			return "Japanese";
		}
		public override String GetDescription()
		{
			return "Japanese (ISO-2022-JP)";
		}
		public override SBChSConvBase.TPlCharset.MetaClass GetMetaClass()
		{
			return TPlISO_2022_JP.MetaClass.instance;
		}
		public TPlISO_2022_JP() : base()
		{}
		public TPlISO_2022_JP(bool NoInit) : base(NoInit)
		{}
		public TPlISO_2022_JP(int Shift) : base(Shift)
		{}
	}
}
