/*
 * Holds a single static TElXMLTransform.MetaClass reference in Value.
 */
using System.Security;
using SBXMLCore;

namespace SBXMLTransform
{
internal static class TElXMLTransformClass
{
    public static TElXMLTransform.MetaClass Value;
}

}
