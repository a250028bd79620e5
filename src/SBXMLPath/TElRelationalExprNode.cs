/*
 * Parses and evaluates the XPath comparisons '<', '<=', '>' and '>='. CreateNode cuts a query at
 * top-level comparison operators into additive pieces and stores operand, operator code, operand
 * and so on in m_listChields; with no operator, it returns the additive node itself. GetResBoolean
 * walks that list left to right. It turns each pair of operands into numbers under the node-set
 * rules and feeds each boolean result into the next comparison.
 */
using SBUtils;
using SBXMLCore;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBXMLPath
{
  [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElRelationalExprNode : TElXPathNode
	{
		public TElRelationalExprNode(TElXPath XPath) : base(XPath)
		{
			m_iNodeType = 12;
		}
		
		public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
		{
			// The 1-based scan tracks quotes, parentheses and brackets as in the additive parser,
			// so "f(a<b)" and "'<'" are never split here.
			int iStart = 1, iApostrophe = -1, iQuote = -1, iIndexBraket = 0, iIndexSquareBraket = 0;
			TElXPathNode lpNode = null;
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
						case '[':
							iIndexSquareBraket = iIndexSquareBraket + 1;
							break;
						case ']':
							iIndexSquareBraket = iIndexSquareBraket - 1;
							break;
						case '<':
						case '>':
							// The operator needs text before it in the piece and something after
							// it. A '<' or '>' that is the last character, or one followed only by
							// a final '=' as in "a<=", is not split.
							if (	i - iStart + 1 > 1 && 
								(i >= sQuery.Length - 1 ? i < sQuery.Length && sQuery[i+1-1] != '=' : true) && 
								iIndexBraket == 0 && 
								iIndexSquareBraket == 0
							)
							{
								string str = (TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(sQuery.Substring(iStart - 1, i - iStart))));
								if (lpNode == null) 
								{
									lpNode = new TElRelationalExprNode(XPath);
								}
								// Each side is parsed as an additive expression; any failure
								// discards the node and returns null.
								TElXPathNode lpChildNode = TElAdditiveExprNode.CreateNode(str, XPath);
								if (lpChildNode == null) 
								{
									TElXPathNode.DestroyNode(lpNode);
									lpNode = null;
									return lpNode;
								}
								lpNode.m_listChields.Add(lpChildNode);
								// A following '=' makes the operator '<=' or '>=', and i then
								// steps past the '=' as well. For "a<=b", i moves from 2 to 4 and
								// the next piece is "b".
								if (((i < sQuery.Length ? sQuery[i + 1 - 1] : ' ')== '=')) 
								{
									if (((i <= sQuery.Length ? sQuery[i - 1] : ' ')== '>')) 
										lpNode.m_listChields.Add((short) (EExprOperator.eoBiggerEq));
									else 
										lpNode.m_listChields.Add((short) (EExprOperator.eoSmallerEq));
									i = i + 1;
								}
								else 
								{
									if (((i <= sQuery.Length ? sQuery[i - 1] : ' ')== '>')) 
										lpNode.m_listChields.Add((short) (EExprOperator.eoBigger));
									else 
										lpNode.m_listChields.Add((short) (EExprOperator.eoSmaller));
								}
								i = i + 1;
								if (((i < sQuery.Length ? sQuery[i + 1 - 1] : ' ')== '=')) 
									i = i + 1;
								iStart = i;
								continue;
							}
							break;
					}
				}
				i = i + 1;
			}
			// The piece after the last operator, head-trimmed, completes the operand list.
			string sString = (TElXPathNode.CutSpaceHead(sQuery.Substring(iStart - 1, i - iStart)));
			TElXPathNode lpNode2 = TElAdditiveExprNode.CreateNode(sString, XPath);
			if (lpNode2 != null) {
				if (lpNode != null) 
					lpNode.m_listChields.Add(lpNode2);
				else 
					lpNode = lpNode2;
			}
			else {
				TElXPathNode.DestroyNode(lpNode);
				lpNode = null;
				return lpNode;
			}
			return lpNode;
		}
		
		/// <summary>
		/// Evaluates a chain such as "a &lt; b &lt; c" left to right as "(a &lt; b) &lt; c". Node sets are compared member by member through number conversion, and hold when
		/// any member (pair) does. Any NaN operand gives false.
		/// </summary>
		public TElBoolean GetResBoolean(TElXMLDOMNode Context, ArrayList List)
		{
			TElRelationalExprNode lpSelf = this;
			TElBoolean result = new TElBoolean();
			result.m_bValue = true;
			result.m_bIsNaN = false;
			int eval_type = 0;
			int eval_type2 = 0;
			ArrayList EvaluatedList = null;
			ArrayList EvaluatedList2 = null;
			TElBoolean EvaluatedBoolean = null;
			TElBoolean EvaluatedBoolean2 = null;
			TElNumber EvaluatedNumber = null;
			TElNumber EvaluatedNumber2 = null;
			TElString EvaluatedString = null;
			TElString EvaluatedString2 = null;
			(m_listChields[0] as TElXPathNode).GetResult(Context, List, ref eval_type, ref EvaluatedList, ref EvaluatedBoolean, ref EvaluatedNumber, ref EvaluatedString);
			int i = 1;
			while(true) {
				// Operator codes sit at odd indexes i and right operands at i+1; the loop steps by
				// 2.
				if (i > m_listChields.Count - 2) break;
				(m_listChields[i + 1] as TElXPathNode).GetResult(Context, List, ref eval_type2, ref EvaluatedList2, ref EvaluatedBoolean2, ref EvaluatedNumber2, ref EvaluatedString2);
				// The value is reset to false before each comparison. When a node set on either
				// side is empty, its loops never run and the result stays false, so "//none < 5"
				// is false.
				result.m_bValue = false;
				// A node set facing a boolean is compared as a boolean itself.
				if ((eval_type == 0) && (eval_type2 == 1)) { EvaluatedBoolean = lpSelf.boolean_func(EvaluatedList); eval_type = 1; }
				// For "a > false()" with a non-empty a, a becomes true(); both booleans later
				// become numbers, and 1 > 0 holds.
				if ((eval_type2 == 0) && (eval_type == 1)) { EvaluatedBoolean2 = lpSelf.boolean_func(EvaluatedList2); eval_type2 = 1; }
				if (eval_type == 0) 
				{
					if (eval_type2 == 0) 
					{
						// With node sets on both sides, every pair of nodes is converted with
						// number_func and compared. Pairs with a NaN side are skipped, and the
						// search stops at the first pair that holds.
						for (int iIndex1 = 0; iIndex1 <= EvaluatedList.Count - 1; iIndex1 = iIndex1 + 1) {
							for (int iIndex2 = 0; iIndex2 <= EvaluatedList2.Count - 1; iIndex2 = iIndex2 + 1) {
								EvaluatedNumber = lpSelf.number_func(EvaluatedList[iIndex1] as TElXMLDOMNode);
								EvaluatedNumber2 = lpSelf.number_func(EvaluatedList2[iIndex2] as TElXMLDOMNode);
								if (EvaluatedNumber.IsNaN() || EvaluatedNumber2.IsNaN()) 
									continue;
								if ((short) (m_listChields[i]) == (short) (EExprOperator.eoBigger)) 
								{
									result.m_bValue = EvaluatedNumber.GetReal() > EvaluatedNumber2.GetReal();
								}
								else 
								{
									if ((short) (m_listChields[i]) == (short) (EExprOperator.eoBiggerEq)) 
									{
										// Because NaN pairs are skipped first, !(a < b) here
										// equals a >= b, and !(a > b) equals a <= b.
										result.m_bValue = !(EvaluatedNumber.GetReal() < EvaluatedNumber2.GetReal());
									}
									else 
									{
										if ((short) (m_listChields[i]) == (short) (EExprOperator.eoSmaller)) 
										{
											result.m_bValue = EvaluatedNumber.GetReal() < EvaluatedNumber2.GetReal();
										}
										else 
										{
											if ((short) (m_listChields[i]) == (short) (EExprOperator.eoSmallerEq)) 
											{
												result.m_bValue = !(EvaluatedNumber.GetReal() > EvaluatedNumber2.GetReal());
											}
										}
									}
								}
								if (result.m_bValue) 
									break;
							}
							if (result.m_bValue) 
								break;
						}
					}
					else 
					{
						// Left is a node set and right is a scalar: the right side is converted
						// once, and a number is used as GetResult gave it. Then it is compared
						// with each left node until one holds.
						if (eval_type2 == 1) 
							EvaluatedNumber2 = lpSelf.number_func(EvaluatedBoolean2);
						else if (eval_type2 == 3) 
							EvaluatedNumber2 = lpSelf.number_func(EvaluatedString2);
						for (int iIndex1 = 0; iIndex1 <= EvaluatedList.Count - 1; iIndex1 = iIndex1 + 1) {
							EvaluatedNumber = lpSelf.number_func(EvaluatedList[iIndex1] as TElXMLDOMNode);
							if (EvaluatedNumber.IsNaN() || EvaluatedNumber2.IsNaN()) 
								continue;
							if ((short) (m_listChields[i]) == (short) (EExprOperator.eoBigger)) 
							{
								result.m_bValue = EvaluatedNumber.GetReal() > EvaluatedNumber2.GetReal();
							}
							else 
							{
								if ((short) (m_listChields[i]) == (short) (EExprOperator.eoBiggerEq)) 
								{
									result.m_bValue = !(EvaluatedNumber.GetReal() < EvaluatedNumber2.GetReal());
								}
								else 
								{
									if ((short) (m_listChields[i]) == (short) (EExprOperator.eoSmaller)) 
									{
										result.m_bValue = EvaluatedNumber.GetReal() < EvaluatedNumber2.GetReal();
									}
									else 
									{
										if ((short) (m_listChields[i]) == (short) (EExprOperator.eoSmallerEq)) 
										{
											result.m_bValue = !(EvaluatedNumber.GetReal() > EvaluatedNumber2.GetReal());
										}
									}
								}
							}
							if (result.m_bValue) 
								break;
						}
					}
				}
				else 
				{
					if (eval_type == 1) 
					{
						// Left is a scalar and is converted once; a number is used as GetResult
						// gave it.
						EvaluatedNumber = lpSelf.number_func(EvaluatedBoolean);
					}
					else 
					{
						if (eval_type == 3) 
						{
							EvaluatedNumber = lpSelf.number_func(EvaluatedString);
						}
					}
					
					// Right is a node set: each of its nodes is compared with the fixed left
					// number, stopping at the first match.
					if (eval_type2 == 0) 
					{
						
						for (int iIndex1 = 0; iIndex1 <= EvaluatedList2.Count - 1; iIndex1 = iIndex1 + 1) {
							EvaluatedNumber2 = lpSelf.number_func(EvaluatedList2[iIndex1] as TElXMLDOMNode);
							if (EvaluatedNumber.IsNaN() || EvaluatedNumber2.IsNaN()) 
								continue;
							if ((short) (m_listChields[i]) == (short) (EExprOperator.eoBigger)) 
							{
								result.m_bValue = EvaluatedNumber.GetReal() > EvaluatedNumber2.GetReal();
							}
							else 
							{
								if ((short) (m_listChields[i]) == (short) (EExprOperator.eoBiggerEq)) 
								{
									result.m_bValue = !(EvaluatedNumber.GetReal() < EvaluatedNumber2.GetReal());
								}
								else 
								{
									if ((short) (m_listChields[i]) == (short) (EExprOperator.eoSmaller)) 
									{
										result.m_bValue = EvaluatedNumber.GetReal() < EvaluatedNumber2.GetReal();
									}
									else 
									{
										if ((short) (m_listChields[i]) == (short) (EExprOperator.eoSmallerEq)) 
										{
											result.m_bValue = !(EvaluatedNumber.GetReal() > EvaluatedNumber2.GetReal());
										}
									}
								}
							}
							if (result.m_bValue) 
								break;
						}
					}
					else 
					{
						if (eval_type2 == 1) 
						{
							EvaluatedNumber2 = lpSelf.number_func(EvaluatedBoolean2);
						}
						else 
						{
							if (eval_type2 == 3) 
							{
								EvaluatedNumber2 = lpSelf.number_func(EvaluatedString2);
							}
						}
						
						// Both sides are scalars: one comparison is made, and it is false if
						// either side is NaN.
						if (EvaluatedNumber.IsNaN() || EvaluatedNumber2.IsNaN()) 
						{
							result.m_bValue = false;
						}
						else if ((short) (m_listChields[i]) == (short) (EExprOperator.eoBigger)) 
						{
							result.m_bValue = EvaluatedNumber.GetReal() > EvaluatedNumber2.GetReal();
						}
						else 
						{
							if ((short) (m_listChields[i]) == (short) (EExprOperator.eoBiggerEq)) 
							{
								result.m_bValue = !(EvaluatedNumber.GetReal() < EvaluatedNumber2.GetReal());
							}
							else 
							{
								if ((short) (m_listChields[i]) == (short) (EExprOperator.eoSmaller)) 
								{
									result.m_bValue = EvaluatedNumber.GetReal() < EvaluatedNumber2.GetReal();
								}
								else 
								{
									if ((short) (m_listChields[i]) == (short) (EExprOperator.eoSmallerEq)) 
									{
										result.m_bValue = !(EvaluatedNumber.GetReal() > EvaluatedNumber2.GetReal());
									}
								}
							}
						}
					}
					
				}
				
				// The result is the left operand for the next operator, so "3 > 2 > 1" is "true() > 1".
				eval_type = 1;
				EvaluatedBoolean = result.m_bValue ? true_func() : false_func();
				// For "5 < 3 < 1", 5 < 3 is false, so the next step compares 0 < 1, which is true;
				// then i=5 exceeds Count-2=3.
				i = i + 2;
			}
			// The left-hand evaluation objects go through FreeAndNil before returning; result is a
			// separate object.
			object tmpList = EvaluatedList;  SBUtils.__Global.FreeAndNil(ref tmpList);  EvaluatedList = tmpList as System.Collections.ArrayList;
			object tmpBoolean = EvaluatedBoolean;  SBUtils.__Global.FreeAndNil(ref tmpBoolean);  EvaluatedBoolean = tmpBoolean as SBXMLPath.TElBoolean;
			object tmpNumber = EvaluatedNumber;  SBUtils.__Global.FreeAndNil(ref tmpNumber);  EvaluatedNumber = tmpNumber as SBXMLPath.TElNumber;
			object tmpString = EvaluatedString;  SBUtils.__Global.FreeAndNil(ref tmpString);  EvaluatedString = tmpString as SBXMLPath.TElString;
			return result;
		}
	}
}
