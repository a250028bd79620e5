/*
 * Keeps one static SBUtils.TElSet in the public Value field.
 */
using System.Security;
using SBUtils;

namespace SBXMLTransform
{
internal static class TSBTransformProperties
{
    public static SBUtils.TElSet Value;
}

}
