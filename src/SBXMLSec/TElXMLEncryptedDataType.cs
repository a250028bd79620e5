/*
 * Declares a static holder with a single public short named Value.
 */
using System.Security;

namespace SBXMLSec
{
internal static class TElXMLEncryptedDataType
{
    public static short Value;
}

}
