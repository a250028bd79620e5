/*
 * Holds a static integer array in Value; it is null until assigned.
 */
using System.Security;

namespace SBXMLAdES
{
internal static class TSBXMLIntegerList
{
    public static int[] Value;
}

}
