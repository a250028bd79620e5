/*
 * Static holder exposing a single writable short through its Value field.
 */
using System.Security;

namespace SBXMLSec
{
internal static class TElXMLKeyInfoX509DataParam
{
    public static short Value;
}

}
