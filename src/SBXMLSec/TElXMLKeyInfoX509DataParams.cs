/*
 * Holds a single static short in the public Value field.
 */
using System.Security;
using SBUtils;

namespace SBXMLSec
{
internal static class TElXMLKeyInfoX509DataParams
{
    public static short Value;
}

}
