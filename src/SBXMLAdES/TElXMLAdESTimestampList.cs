/*
 * Keeps a single static TElXMLGenericTimestampList in the public Value field.
 */
using System.Security;

namespace SBXMLAdES
{
internal static class TElXMLAdESTimestampList
{
    public static TElXMLGenericTimestampList Value;
}

}
