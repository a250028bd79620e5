/*
 * Parses and evaluates XPath '*', "div" and "mod" expressions. CreateNode scans like the additive
 * parser, cuts at top-level multiplicative operators and hands each piece to the unary parser. It
 * stores operand, operator code, operand and so on in m_listChields, and it returns the unary node
 * directly when nothing splits. GetResNumber folds that list left to right. The additive parser
 * calls CreateNode once for each of its pieces.
 */
using SBUtils;
using SBXMLCore;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBXMLPath
{
  [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElMultiplicativeExprNode : TElXPathNode
	{
		public TElMultiplicativeExprNode(TElXPath XPath) : base(XPath)
		{
			m_iNodeType = 14;
		}
		
		public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
		{
			// The 1-based scan and the tracking of quotes, parentheses and brackets work as in the
			// additive parser. Split candidates are '*', and any 'm' or 'd' that may begin "mod"
			// or "div".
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
						case '*':
						case 'm':
						case 'd':
							if (
								iIndexBraket == 0 && 
								iIndexSquareBraket == 0 
							)
							{
								// '*' splits when it is neither the first character of the piece
								// nor the last of the query. "div" and "mod" split only with two
								// or more piece characters before them, a space or ')' just
								// before, a space or '(' just after, and at least one more
								// character after that. So "a/div" and "child::mod" stay names.
								if ((sQuery[i - 1] == '*' && i - iStart + 1 > 1 && i < sQuery.Length) || 
									(i - iStart + 1 > 2 && (sQuery[i-2] == ' ' || sQuery[i-2] == ')') && i < sQuery.Length - 3 && 
									(sQuery[i+3-1] == ' ' || sQuery[i+3-1] == '(') && 
									((sQuery[i - 1] == 'm' && sQuery[i + 1-1] == 'o' && sQuery[i + 2-1] == 'd') || (sQuery[i - 1] == 'd' && sQuery[i + 1-1] == 'i' && sQuery[i + 2-1] == 'v'))))
								{
									// For "6 div 2", 'd' is at i=3, so str is "6" and eoDiv is
									// stored. i then jumps by 3 to the space after "div", and the
									// final piece " 2" is head-trimmed to "2".
									string str = (TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(sQuery.Substring(iStart - 1, i - iStart))));
									if ((i <= sQuery.Length ? sQuery[i - 1] : ' ')== '*') 
									{
										// A '*' after '@', '(', '[', '::', '/' or at the start of a
										// piece is a name wildcard, not multiplication, so
										// scanning goes on without splitting. For example, "@*" or
										// "child::*".
										if (str.Length == 0 || str[str.Length-1] == '@' || str[str.Length-1] == '(' || str[str.Length-1] == '[' || str[str.Length-1] == '/' || (str.Length > 1 && str[str.Length-1] == ':' && str[str.Length-2] == ':')) 
										{
											i = i + 1;
											continue;
										}
									}
									if (lpNode == null) 
									{
										lpNode = new TElMultiplicativeExprNode(XPath);
									}
									// Each piece is parsed as a unary expression; on failure the
									// node built so far is discarded and null is returned.
									TElXPathNode lpChildNode = TElUnaryExprNode.CreateNode(str, XPath);
									if (lpChildNode == null) 
									{
										TElXPathNode.DestroyNode(lpNode);
										lpNode = null;
										return lpNode;
									}
									lpNode.m_listChields.Add(lpChildNode);
									if (((i <= sQuery.Length ? sQuery[i - 1] : ' ')== '*')) 
										lpNode.m_listChields.Add((short) (EExprOperator.eoMultiple));
									else if (((i <= sQuery.Length ? sQuery[i - 1] : ' ')== 'd')) 
										lpNode.m_listChields.Add((short) (EExprOperator.eoDiv));
									else 
										lpNode.m_listChields.Add((short) (EExprOperator.eoMod));
									if (((i <= sQuery.Length ? sQuery[i - 1] : ' ')== '*')) 
										i = i + 1;
									else 
										i = i + 3;
									iStart = i;
									continue;
								}
							}
							break;
					}
				}
				i = i + 1;
			}
			string sString = (TElXPathNode.CutSpaceHead(sQuery.Substring(iStart - 1, i - iStart)));
			TElXPathNode lpNode2 = TElUnaryExprNode.CreateNode(sString, XPath);
			// With no operator found, the trailing piece's node becomes the result itself, so a
			// plain term never gets a multiplicative node.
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
		/// Multiplies or divides left to right. A divisor of zero gives an infinity, or NaN for
		/// "0 div 0"; "7 mod 0" is NaN.
		/// </summary>
		public TElNumber GetResNumber(TElXMLDOMNode Context, ArrayList List)
		{
			// Walks the operand and operator list in the same way as the additive evaluator; "8
			// div 2 * 3" gives 4 and then 12.
			TElMultiplicativeExprNode lpSelf = this;
			TElNumber result = new TElNumber();
			result.m_bIsNaN = false;
			int eval_type = 0;
			ArrayList EvaluatedList = null;
			TElBoolean EvaluatedBoolean = null;
			TElNumber EvaluatedNumber = null;
			TElString EvaluatedString = null;
			(m_listChields[0] as TElXPathNode).GetResult(Context, List, ref eval_type, ref EvaluatedList, ref EvaluatedBoolean, ref EvaluatedNumber, ref EvaluatedString);
			if (eval_type == 0) 
				EvaluatedNumber = lpSelf.number_func(EvaluatedList);
			else if (eval_type == 1) 
				EvaluatedNumber = lpSelf.number_func(EvaluatedBoolean);
			else if (eval_type == 3) 
				EvaluatedNumber = lpSelf.number_func(EvaluatedString);
			if (EvaluatedNumber.IsNaN()) 
				result.m_bIsNaN = true;
			else 
				result.SetReal(EvaluatedNumber.GetReal());
			if (result.IsNaN()) 
				return result;
			int i = 1;
			while(true) {
				if (i > m_listChields.Count - 2) break;
				(m_listChields[i + 1] as TElXPathNode).GetResult(Context, List, ref eval_type, ref EvaluatedList, ref EvaluatedBoolean, ref EvaluatedNumber, ref EvaluatedString);
				if (eval_type == 0) 
					EvaluatedNumber = lpSelf.number_func(EvaluatedList);
				else if (eval_type == 1) 
					EvaluatedNumber = lpSelf.number_func(EvaluatedBoolean);
				else if (eval_type == 3) 
					EvaluatedNumber = lpSelf.number_func(EvaluatedString);
				if (EvaluatedNumber.IsNaN()) 
					result.m_bIsNaN = true;
				else 
				{
					if ((short) (m_listChields[i]) == (short) (SBXMLPath.EExprOperator.eoMultiple)) 
					{
						result.SetReal(result.GetReal() * EvaluatedNumber.GetReal());
					}
					else 
					{
						if ((short) (m_listChields[i]) == (short) (SBXMLPath.EExprOperator.eoDiv)) 
						{
							result.SetReal(result.GetReal() / EvaluatedNumber.GetReal());
						}
						else 
						{
							// Mod uses the C# % operator on doubles, so a fractional remainder is
							// kept: "7.5 mod 2" gives 1.5.
							if ((short) (m_listChields[i]) == (short) (SBXMLPath.EExprOperator.eoMod)) 
							{
								if (EvaluatedNumber.GetReal() == 0) 
									result.m_bIsNaN = true;
								else 
									result.SetReal(result.GetReal() % EvaluatedNumber.GetReal());
							}
							else 
							{
								// Any other operator code also makes the result NaN.
								result.m_bIsNaN = true;
							}
						}
					}
				}
				// Each round's evaluation objects are passed to FreeAndNil before the NaN check
				// may stop the loop.
				object tmpList = EvaluatedList;  SBUtils.__Global.FreeAndNil(ref tmpList);  EvaluatedList = tmpList as System.Collections.ArrayList;
				object tmpBoolean = EvaluatedBoolean;  SBUtils.__Global.FreeAndNil(ref tmpBoolean);  EvaluatedBoolean = tmpBoolean as SBXMLPath.TElBoolean;
				object tmpNumber = EvaluatedNumber;  SBUtils.__Global.FreeAndNil(ref tmpNumber);  EvaluatedNumber = tmpNumber as SBXMLPath.TElNumber;
				object tmpString = EvaluatedString;  SBUtils.__Global.FreeAndNil(ref tmpString);  EvaluatedString = tmpString as SBXMLPath.TElString;
				if (result.IsNaN()) 
					break;
				i = i + 2;
			}
			return result;
		}
	}
}
