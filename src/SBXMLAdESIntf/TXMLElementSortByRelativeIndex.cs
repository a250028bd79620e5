/*
 * Orders DOM elements for sorting by ascending RelativeIndex, returning their difference; for
 * example, indexes 2 and 5 give -3, so the first element sorts ahead of the second.
 */
using System.Collections;
using SBXMLCore;
using SBXMLDefs;
using SBXMLTransform;
using SBXMLAdES;

namespace SBXMLAdESIntf
{
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
internal class TXMLElementSortByRelativeIndex : IComparer
{
    public int Compare(object X, object Y)
    {
        return (X as TElXMLDOMElement).RelativeIndex - (Y as TElXMLDOMElement).RelativeIndex;
    }
}

}
