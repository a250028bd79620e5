using System.Security;

namespace SBXMLAdES
{
/// <summary>
/// Holder for a single shared static short value.
/// </summary>
internal static class TSBXAdESForm
{
    public static short Value;

    // Bounds the XAdES processor checks before adding unsigned properties: counter signatures
    // up to form C, reference lists up to X, X timestamps up to X-L.
    public const short xfC = __Global.XAdES_C;
    public const short xfX1 = __Global.XAdES_X;
    public const short xfX2 = __Global.XAdES_X_L;
}

}
