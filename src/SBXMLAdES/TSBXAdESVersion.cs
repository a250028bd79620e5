using System.Security;

namespace SBXMLAdES
{
/// <summary>
/// Holder for a single shared static short value.
/// </summary>
internal static class TSBXAdESVersion
{
    public static short Value;
}

}
