/*
 * Holds shared data for the CJK charset unit: display names for the supported encodings and GB
 * 18030 range arrays. Initialize forces the static initializer to run.
 */
namespace SBChSCJK {
using System.Runtime.CompilerServices;
using SBChSConvBase;


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
[System.Runtime.InteropServices.ComVisible(true)]
public class __Global {


    
 internal static ushort[] GB_18030_Raw_Ranges = null;
    
 internal static ushort[] GB_18030_Uni_Ranges = null;
    
 /// <summary>
 /// Paired by index with GB_18030_Ranges; both arrays have four entries.
 /// </summary>
 internal static readonly int[] GB_18030_Bases = new int[] {129, 48, 129, 48};
    
 internal static readonly int[] GB_18030_Ranges = new int[] {99, 16, 126, 16};
    
 /// <summary>
 /// Matches the string TPlShiftJIS.GetDescription returns, as SEUC_JP does for TPlEUC_JP.
 /// </summary>
 public const string SShiftJIS = "Japanese (Shift-JIS)";
    
 public const string SEUC_JP = "Japanese (EUC)";
    
 public const string SISO_2022_JP = "Japanese (ISO-2022-JP)";
    
 public const string SISO_2022_JP_2 = "Japanese (ISO-2022-JP-2)";
    
 public const string SGBK = "Chinese Simplified (GBK/GB2312)";
    
 public const string SHZ_GB_2312 = "Chinese Simplified (HZ-GB2312)";
    
 public const string SGB_18030 = "Chinese Simplified (GB-18030)";
    
 public const string SISO_2022_CN = "Chinese Simplified (ISO-2022-CN)";
    
 public const string SISO_2022_CN_EXT = "Chinese Simplified (ISO-2022-CN-EXT)";
    
 public const string SBigFiveHKSCS = "Chinese Traditional (Big5 HKSCS)";
    
 public const string SEUC_TW = "Chinese Traditional (EUC-TW)";
    
 public const string SCP949 = "Korean (CP949)";
    
 public const string SJohab = "Korean (Johab)";
    
 public const string SEUC_KR = "Korean (EUC)";
    
 public const string SISO_2022_KR = "Korean (ISO-2022-KR)";

 /// <summary>
 /// The runtime runs a type initializer at most once, so repeated calls are harmless.
 /// </summary>
 public static void Initialize () 
    {
RuntimeHelpers.RunClassConstructor(typeof(__Global).TypeHandle);    }


    public __Global() {}
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
[System.Runtime.InteropServices.ComVisible(true)]
public class Unit : __Global {


    public Unit() {}
}

} // namespace SBChSCJK
