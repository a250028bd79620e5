/*
 * Decides which kind of primary expression a trimmed query is. It tries, in order, a variable
 * reference, a fully parenthesized expression, a literal, a number and a function call, and the
 * first parser that returns a node wins.
 */
using SBUtils;
using System.Runtime.InteropServices;

namespace SBXMLPath
{
  [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElPrimaryExprNode : TElXPathNode
	{
		
		public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
		{
			TElXPathNode lpNode = null;
			if (sQuery.Length == 0) 
				return lpNode;
			sQuery = TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(sQuery));
			lpNode = TElVariableReferenceNode.CreateNode(sQuery, XPath);
			if (lpNode == null) 
			{
				// Text that starts with '(' and ends with ')' is parsed from its inside as an
				// or-expression, and that inner node is returned with no wrapper. If the inside
				// fails, null comes back and the later parsers are not tried.
				if (((1 <= sQuery.Length ? sQuery[1-1] : ' ')== '(') && (sQuery.Length != 0 ? sQuery[sQuery.Length-1] : (char) 0) == ')') 
				{
					TElXPathNode lpChildNode = TElOrExprNode.CreateNode(TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(sQuery.Substring(2 - 1, sQuery.Length - 2))), XPath);
					if (lpChildNode == null) 
						return lpNode;
					else 
						lpNode = lpChildNode;
				}
				else 
				{
					lpNode = TElLiteralNode.CreateNode(sQuery, XPath);
					if (lpNode == null) 
					{
						lpNode = TElNumberNode.CreateNode(sQuery, XPath);
						if (lpNode == null) 
							lpNode = TElFunctionCallNode.CreateNode(sQuery, XPath);
					}
				}
			}
			return lpNode;
		}
		
		public TElPrimaryExprNode(TElXPath XPath) : base(XPath)
		{
		}
	}
}
