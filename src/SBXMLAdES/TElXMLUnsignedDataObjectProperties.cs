/*
 * Static class whose only member is a public TElXMLAnyTypeList named Value.
 */
using System.Security;

namespace SBXMLAdES
{
internal static class TElXMLUnsignedDataObjectProperties
{
    public static TElXMLAnyTypeList Value;
}

}
