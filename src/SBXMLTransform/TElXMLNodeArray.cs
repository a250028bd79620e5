/*
 * Holds a static TElXMLDOMNode array in Value; it is null until assigned.
 */
using System.Security;
using SBXMLCore;

namespace SBXMLTransform
{
internal static class TElXMLNodeArray
{
    public static TElXMLDOMNode[] Value;
}

}
