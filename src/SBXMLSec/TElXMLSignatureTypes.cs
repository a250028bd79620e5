/*
 * Keeps one static short in a public Value field, zero by default.
 */
using System.Security;
using SBUtils;

namespace SBXMLSec
{
internal static class TElXMLSignatureTypes
{
    public static short Value;
}

}
