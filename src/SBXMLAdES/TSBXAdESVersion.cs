using System.Security;

namespace SBXMLAdES
{
/// <summary>
/// Holder for a single shared static short value.
/// </summary>
internal static class TSBXAdESVersion
{
    public static short Value;

    // Names the XAdES processor uses for the version numbers of __Global.
    public const short xv1_1_1 = __Global.XAdES_v1_1_1;
    public const short xv1_2_2 = __Global.XAdES_v1_2_2;
    public const short xv1_3 = __Global.XAdES_v1_3_2;
    public const short xv1_4_1 = __Global.XAdES_v1_4_1;
}

}
