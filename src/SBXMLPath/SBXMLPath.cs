/*
 * Holds static short values for XPath node, axis, test and expression kinds, plus a comparer that
 * sorts DOM nodes into document order. The comparer builds each node's ancestor chain from the
 * root down, then finds the first position where the two chains differ. The order is decided at
 * that point by attribute-first placement or RelativeIndex. If one chain is a prefix of the other,
 * the ancestor comes first.
 */
using System;
using System.Collections;
using SBUtils;
using SBXMLCore;

namespace SBXMLPath
{
	internal static class TXPathNodeType
	{
		public static short Value = 0;
	}
	
	internal static class TElAxisType
	{
		public static short Value = 0;
	}
	
	internal static class TElNodeTestType
	{
		public static short Value = 0;
	}
	
	internal static class TElEqualityExprType
	{
		public static short Value = 0;
	}
	
	internal static class TElRelationalExprType
	{
		public static short Value = 0;
	}
	
	internal static class TElAdditiveExprType
	{
		public static short Value = 0;
	}
	
	internal static class TElMultiplicativeExprType
	{
		public static short Value = 0;
	}
	
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	internal class TNodesSortFunc: IComparer
	{
		#region Public methods
		public int Compare(Object Item1, Object Item2)
		{
			TElXMLDOMNode n1   = Item1 as TElXMLDOMNode;
			TElXMLDOMNode n2   = Item2 as TElXMLDOMNode;
			int n3             = 0;
			ArrayList Bubaleh1 = null;
			ArrayList Bubaleh2 = null;
			object tmp         = null;
			
			// Identical references compare equal without building any chains.
			if ((object)n1 == (object)n2) {
				n3 = 0;
				return n3;
			}
			
			// Insert(0) puts the list in root-first order, ending with the node itself.
			Bubaleh1 = new ArrayList();
			while (n1 != null) {
				Bubaleh1.Insert(0, n1);
				// An attribute (NodeType 2) climbs through OwnerElement rather than ParentNode.
				// The walk ends at a null parent or at a node that is its own parent.
				if (n1.NodeType == 2) {
					n1 = ((n1 as TElXMLDOMAttr)).OwnerElement;
				} else {
					if ((object)n1 == (object)n1.ParentNode) {
						n1 = null;
					} else {
						n1 = n1.ParentNode;
					}
				}
			}
			
			Bubaleh2 = new ArrayList();
			while (n2 != null) {
				Bubaleh2.Insert(0, n2);
				if (n2.NodeType == 2) {
					n2 = ((n2 as TElXMLDOMAttr)).OwnerElement;
				} else {
					if ((object)n2 == (object)n2.ParentNode) {
						n2 = null;
					} else {
						n2 = n2.ParentNode;
					}
				}
			}
			
			// Chains are compared by reference, so i counts the shared ancestors from the root.
			int i = 0;
			while ((i < Bubaleh1.Count) && (i < Bubaleh2.Count) && (Bubaleh1[i] == Bubaleh2[i])) {
				i++;
			}
			
			// No shared root means the nodes lie in separate trees. A chain rooted at an attribute
			// sorts first, and otherwise the nodes compare equal.
			if (i == 0) {
				if ((((Bubaleh1[0] as TElXMLDOMNode).NodeType == 2) && !((Bubaleh2[0] as TElXMLDOMNode).NodeType == 2))) {
					n3 = -1;
				} else {
					if ((((Bubaleh2[0] as TElXMLDOMNode).NodeType == 2) && !((Bubaleh1[0] as TElXMLDOMNode).NodeType == 2))) {
						n3 = 1;
					} else {
						n3 = 0;
					}
				}
				tmp = Bubaleh1; SBUtils.__Global.FreeAndNil(ref tmp); Bubaleh1 = tmp as ArrayList;
				tmp = Bubaleh2; SBUtils.__Global.FreeAndNil(ref tmp); Bubaleh2 = tmp as ArrayList;
				return n3;
			}
			
			// A chain used up first is an ancestor of the other node, so it precedes it.
			if (i == Bubaleh1.Count) {
				n3 = -1;
			} else {
				if (i == Bubaleh2.Count) {
					n3 = 1;
				} else {
					// Among children of one element, attributes sort before other nodes. For
					// example, attribute A and text T under element E give chains ending E,A and
					// E,T, which diverge at A, so the result is -1.
					if (((Bubaleh1[i] as TElXMLDOMNode).NodeType == 2) && !((Bubaleh2[i] as TElXMLDOMNode).NodeType == 2)) {
						n3 = -1;
					} else {
						if (!((Bubaleh1[i] as TElXMLDOMNode).NodeType == 2) && ((Bubaleh2[i] as TElXMLDOMNode).NodeType == 2)) {
							n3 = 1;
						} else {
							// Two attributes, or two non-attributes, are ordered by RelativeIndex,
							// and equal indexes give 0.
							if (((Bubaleh1[i] as TElXMLDOMNode).NodeType == 2) && ((Bubaleh2[i] as TElXMLDOMNode).NodeType == 2)) {
								n3 = 0;
								if ((Bubaleh1[i] as TElXMLDOMNode).RelativeIndex < (Bubaleh2[i] as TElXMLDOMNode).RelativeIndex) {
									n3 = -1;
								} else {
									if ((Bubaleh1[i] as TElXMLDOMNode).RelativeIndex > (Bubaleh2[i] as TElXMLDOMNode).RelativeIndex) {
										n3 = 1;
									}
								}
							} else {
								n3 = 0;
								if ((Bubaleh1[i] as TElXMLDOMNode).RelativeIndex < (Bubaleh2[i] as TElXMLDOMNode).RelativeIndex) {
									n3 = -1;
								} else {
									if ((Bubaleh1[i] as TElXMLDOMNode).RelativeIndex > (Bubaleh2[i] as TElXMLDOMNode).RelativeIndex) {
										n3 = 1;
									}
								}
							}
						}
					}
				}
			}
			
			// Both lists are passed to FreeAndNil before returning, as on the early return above.
			tmp = Bubaleh1; SBUtils.__Global.FreeAndNil(ref tmp); Bubaleh1 = tmp as ArrayList;
			tmp = Bubaleh2; SBUtils.__Global.FreeAndNil(ref tmp); Bubaleh2 = tmp as ArrayList;
			return n3;
		}
		#endregion  // Public methods
	}
} // namespace SBXMLPath
