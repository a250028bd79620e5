/*
 * Static holder class with a public TElXMLAnyTypeList field named Value.
 */
using SBXMLCore;
using SBXMLDefs;

namespace SBXMLAdES
{
internal static class TElXMLOtherCertStatusRefs
{
    public static TElXMLAnyTypeList Value;
}

}
