/*
 * Keeps a single static int in the public Value field.
 */
using System.Security;

namespace SBXMLAdESIntf
{
internal static class TSBXAdESValidityReason
{
    public static int Value;
}

}
