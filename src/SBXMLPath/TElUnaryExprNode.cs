/*
 * Handles a leading unary minus. CreateNode strips one '-' and parses the rest as a union
 * expression under a one-child unary node; otherwise it returns the union node directly.
 * GetResNumber takes the child's number and toggles its m_bIsNegatif flag.
 */
using SBUtils;
using SBXMLCore;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBXMLPath
{
  [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElUnaryExprNode : TElXPathNode
	{

    public TElUnaryExprNode(TElXPath XPath) : base(XPath)
		{
			m_iNodeType = 15;
		}
		
		public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
		{
			TElXPathNode lpNode = null;
			if (sQuery.Length == 0) 
				return lpNode;
			if (((1 <= sQuery.Length ? sQuery[1-1] : ' ')== '-')) 
			{
				// Only the first '-' is removed, and the text after it is head-trimmed, so "- 3"
				// and "-3" parse the same.
				TElXPathNode lpChildNode = TElUnionExprNode.CreateNode((TElXPathNode.CutSpaceHead(sQuery.Substring(2 - 1, sQuery.Length - 1))), XPath);
				if (lpChildNode != null) 
				{
					lpNode = new TElUnaryExprNode(XPath);
					lpNode.m_listChields.Add(lpChildNode);
				}
			}
			else 
				lpNode = TElUnionExprNode.CreateNode(sQuery, XPath);
			return lpNode;
		}
		
		public TElNumber GetResNumber(TElXMLDOMNode Context, ArrayList List)
		{
			TElNumber result = null;
			// With no child, or a null from the child, null is returned.
			if (m_listChields.Count > 0) 
			{
				result = (m_listChields[0] as TElXPathNode).GetResultNumber(Context, List);
				if (result != null) 
				{
					result.m_bIsNegatif =  !result.m_bIsNegatif;
				}
			}
			return result;
		}
	}
}
