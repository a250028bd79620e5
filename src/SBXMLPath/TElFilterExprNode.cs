/*
 * Handles a primary expression followed by predicates, such as "$x[1]". CreateNode reads up to the
 * first top-level '/' and returns the rest through sQueryTail. It builds a node whose child 0 is
 * the primary and whose child 1 is the predicate; with no predicate, the primary node is returned
 * alone. GetResList applies child 0 and then child 1 to each context node in turn.
 */
using SBUtils;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBXMLPath
{
  [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElFilterExprNode : TElXPathNode
	{
		public TElFilterExprNode(TElXPath XPath) : base(XPath)
		{
			m_iNodeType = 4;
		}
		
		public static TElXPathNode CreateNode(string sQuery, ref string sQueryTail, TElXPath XPath)
		{
			string sPrimary = "", sPredicate = "";
			int iApostrophe = -1, iQuote = -1, iIndexBraket = 0, iIndexSquareBraket = 0;
			bool bStop = false;
			int i = 1;
			while (i <= sQuery.Length) {
				if (iApostrophe != -1) {
					if (sQuery[i-1] == '\'') 
						iApostrophe = -1;
				}
				else if (iQuote != -1) {
					if (sQuery[i-1] == '"') 
						iQuote = -1;
				}
				else {
					switch (sQuery[i-1]) {
						case '\'':
							iApostrophe = i;
							break;
						case '"':
							iQuote = i;
							break;
						case '(':
							iIndexBraket = iIndexBraket + 1;
							break;
						case ')':
							iIndexBraket = iIndexBraket - 1;
							break;
						case ']':
							iIndexSquareBraket = iIndexSquareBraket - 1;
							break;
						case '[':
							iIndexSquareBraket = iIndexSquareBraket + 1;
							// Only the first outermost '[' marks where the primary ends. Later
							// brackets, such as the second one in "$x[1][2]", stay in the
							// predicate text.
							if (iIndexBraket == 0 && iIndexSquareBraket == 1 && sPrimary.Length == 0) 
								sPrimary = TElXPathNode.CutSpaceTail(sQuery.Substring(0, i - 1));
							break;
						case '/':
							if (iIndexBraket == 0 && iIndexSquareBraket == 0) 
								bStop = true;
							
							break;
					}
					if (bStop) 
						break;
				}
				i = i + 1;
			}
			if (iIndexBraket == 0 && iIndexSquareBraket == 0) 
			{
				// The tail begins at the '/' where scanning stopped, so "$x[1]/a" leaves "/a", a
				// primary "$x" and a predicate "[1]". With no top-level '/', i is past the end and
				// the tail is empty.
				sQueryTail = sQuery.Substring(i - 1, sQuery.Length - (i - 1));
				if (sPrimary.Length == 0) 
					sPrimary = (TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(sQuery.Substring(0, i - 1))));
				else 
					sPredicate = (TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(sQuery.Substring(sPrimary.Length, i - 1 - sPrimary.Length))));
			}
			else 
			{
				// Unbalanced parentheses or brackets reject the query and leave an empty tail.
				TElXPathNode result = null;
				sQueryTail = "";
				return result;
			}
			TElXPathNode lpNode = TElPrimaryExprNode.CreateNode(sPrimary, XPath);
			if (lpNode == null) 
			{
				TElXPathNode result = null;
				sQueryTail = "";
				return result;
			}
			// Without predicate text no filter node is made, and the caller gets the primary node
			// itself.
			if (sPredicate.Length == 0) 
			{
				TElXPathNode result = lpNode;
				return result;
			}
			else 
			{
				TElXPathNode result = new TElFilterExprNode(XPath);
				result.m_listChields.Add(lpNode);
				if (sPredicate.Length > 0) 
				{
					lpNode = TElPredicateNode.CreateNode(sPredicate, XPath);
					if (lpNode == null) 
					{
						TElXPathNode.DestroyNode(result);
						result = null;
						return result;
					}
					result.m_listChields.Add(lpNode);
				}
				return result;
			}
		}
		
		/// <summary>
		/// Each node of List is evaluated alone, as a one-item list, and the predicate filters only
		/// the nodes that came from it. The matches are appended in context-node order, and nothing
		/// is merged across context nodes.
		/// </summary>
		public ArrayList GetResList(ArrayList List)
		{
			ArrayList result = new ArrayList();
            int iIndex1 = List.Count - 1;
			for (int i = 0; i <= iIndex1; i ++) {
				ArrayList lpCurrList = new ArrayList();
				lpCurrList.Add(List[i]);
				ArrayList lpEvaluatedList = (m_listChields[0] as TElXPathNode).GetResultList(lpCurrList);
				// A null from either child ends the whole call: the partial result goes through
				// FreeAndNil and is returned.
				if (lpEvaluatedList == null) 
				{
					object result2 = result;
					SBUtils.__Global.FreeAndNil(ref result2);
					result = result2 as ArrayList;
					return result;
				}
				if (lpEvaluatedList.Count > 0) 
				{
					ArrayList lpList = (m_listChields[1] as TElXPathNode).GetResultList(lpEvaluatedList);
					if (lpList == null) 
					{
						object result2 = result;
						SBUtils.__Global.FreeAndNil(ref result2);
						result = result2 as ArrayList;
						return result;
					}
                    int iIndex2 = lpList.Count - 1;
					for (int j = 0; j <= iIndex2; j ++) {
						result.Add(lpList[j]);
					}
				}
				else 
				{
                    int iIndex3 = lpEvaluatedList.Count - 1;
					for (int j = 0; j <= iIndex3; j ++) {
						result.Add(lpEvaluatedList[j]);
					}
				}
			}
			return result;
		}
	}
}
