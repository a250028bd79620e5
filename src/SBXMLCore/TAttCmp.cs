/*
 * Orders XML DOM attributes for IComparer-based sorting. Attributes with the "xmlns" prefix sort
 * first, other differing prefixes are ordered by namespace URI, and remaining ties fall to the
 * local name.
 */
using System;
using System.Collections;
using SBXMLCore;

namespace SBXMLCore
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	internal class TAttCmp: IComparer
	{
		#region Public methods
		public int Compare(Object Item1, Object Item2)
		{
			int n3          = 0;
			TElXMLDOMAttr a = Item1 as TElXMLDOMAttr;
			TElXMLDOMAttr b = Item2 as TElXMLDOMAttr;
			
			string Pref1 = a.Prefix;
			string Pref2 = b.Prefix;
			// Equal prefixes skip the namespace comparison entirely, so two attributes with the
			// same prefix are ordered by local name alone.
			if (Pref1 != Pref2) {
				if ((Pref1 == "xmlns")) {
					n3 = -1;
				} else {
					if ((Pref2 == "xmlns")) {
						n3 = 1;
					} else {
						n3 = string.CompareOrdinal(a.NamespaceURI,b.NamespaceURI);
					}
				}
			} else {
				n3 = 0;
			}
			
			// This also catches differing prefixes that share a namespace URI, which then fall
			// through to local name order.
			if (n3 == 0) {
				n3 = string.CompareOrdinal(a.LocalName,b.LocalName);
			}
			return n3;
		}
		#endregion  // Public methods
	}
} // namespace SBXMLCore
