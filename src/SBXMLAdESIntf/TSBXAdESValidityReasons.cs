/*
 * Static class exposing one public int Value field, zero by default.
 */
using System.Security;
using SBUtils;

namespace SBXMLAdESIntf
{
internal static class TSBXAdESValidityReasons
{
    public static int Value;
}

}
