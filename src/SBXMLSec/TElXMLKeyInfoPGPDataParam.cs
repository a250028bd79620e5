/*
 * Declares one public static short field, Value, on a static class.
 */
using System.Security;

namespace SBXMLSec
{
internal static class TElXMLKeyInfoPGPDataParam
{
    public static short Value;
}

}
