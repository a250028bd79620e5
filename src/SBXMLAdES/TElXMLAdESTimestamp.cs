/*
 * Declares a static holder whose public Value field is a TElXMLGenericTimestamp.
 */
using System.Security;
using SBXMLCore;
using SBXMLDefs;

namespace SBXMLAdES
{
internal static class TElXMLAdESTimestamp
{
    public static TElXMLGenericTimestamp Value;
}

}
