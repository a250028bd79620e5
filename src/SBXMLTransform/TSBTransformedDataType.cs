/*
 * Declares a static holder with one public short field, Value.
 */
using System.Security;

namespace SBXMLTransform
{
internal static class TSBTransformedDataType
{
    public static short Value;
}

}
