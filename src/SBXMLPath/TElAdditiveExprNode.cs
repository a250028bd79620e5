/*
 * Parses and evaluates additive XPath expressions. CreateNode cuts a query at top-level '+' and
 * '-' and hands each piece to the multiplicative parser, storing the results in m_listChields as
 * operand, operator code, operand and so on. When no split happens, the multiplicative node itself
 * is returned instead of an additive node. EndsWithOperator looks at the text before a '-' to tell
 * a unary minus from a binary one. GetResNumber folds the stored list left to right into one
 * number.
 */
using SBUtils;
using SBXMLCore;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBXMLPath
{
  [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElAdditiveExprNode : TElXPathNode
	{
		public TElAdditiveExprNode(TElXPath XPath) : base(XPath)
		{
			m_iNodeType = 13;
		}
		
		/// <summary>
		/// Splits at top-level '+' and '-' and passes each piece to the multiplicative parser. A
		/// '-' that continues a name, as in "a-b", is kept in the name; after a number, a space,
		/// ')' or ']' it is an operator. Negations are kept whole.
		/// </summary>
		public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
		{
			// Positions are 1-based, so i and iStart index sQuery[i-1]. iApostrophe and iQuote are
			// -1 outside a string literal; inside one, only the matching closing quote is checked,
			// so brackets and operators in "'a-b'" never split.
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
						case '+':
						case '-':
							// A split needs at least one character of the current piece before the
							// operator. It also needs the operator not to be the last character of
							// the query and to sit outside every parenthesis and bracket, so "-3"
							// and "f(1-2)" are not cut here.
							if (	i - iStart + 1 > 1 && 
								i < sQuery.Length && 
								iIndexBraket == 0 && 
								iIndexSquareBraket == 0
							)
							{
								// j walks back over letters, digits, '.', '-' and '_' before the
								// operator, and sQuery[j] ends as the first character of that run,
								// or as the operator itself when the run is empty. For "a-b" that
								// is 'a', so the '-' stays in the name; for "3-1" it is the digit
								// '3', so the query splits.
								int j = i - 1;
								while (j > 0 && (char.IsLetterOrDigit(sQuery[j - 1]) || ".-_".IndexOf(sQuery[j - 1]) >= 0))
									j--;
								if (((i <= sQuery.Length ? sQuery[i - 1] : ' ')== '-') && (char.IsLetter(sQuery[j]) || sQuery[j] == '_')) 
								{
									i = i + 1;
									continue;
								}
								string str = (TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(sQuery.Substring(iStart - 1, i - iStart))));
								// A '-' with nothing or an operator before it is a unary minus,
								// so it stays in the next piece for the unary parser.
								if (((i <= sQuery.Length ? sQuery[i - 1] : ' ')== '-') && EndsWithOperator(str)) 
								{
									i = i + 1;
									continue;
								}
								// For "5 - 2 + 1" the list ends as [5, eoMinus, 2, eoPlus, 1],
								// with the last operand added after the loop.
								if (lpNode == null) 
								{
									lpNode = new TElAdditiveExprNode(XPath);
								}
								TElXPathNode lpChildNode = TElMultiplicativeExprNode.CreateNode(str, XPath);
								// A piece that fails to parse discards everything built so far,
								// and null is returned.
								if (lpChildNode == null) 
								{
									TElXPathNode.DestroyNode(lpNode);
									lpNode = null;
									return lpNode;
								}
								lpNode.m_listChields.Add(lpChildNode);
								if (((i <= sQuery.Length ? sQuery[i - 1] : ' ')== '+')) 
									lpNode.m_listChields.Add((short) (EExprOperator.eoPlus));
								else 
									lpNode.m_listChields.Add((short) (EExprOperator.eoMinus));
								i = i + 1;
								iStart = i;
								continue;
							}
							break;
					}
				}
				i = i + 1;
			}
			// The last piece runs from iStart to the end of the query; only its leading spaces are
			// cut here.
			string sString = (TElXPathNode.CutSpaceHead(sQuery.Substring(iStart - 1, i - iStart)));
			TElXPathNode lpNode2 = TElMultiplicativeExprNode.CreateNode(sString, XPath);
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

		// True when Text is empty or ends with an operator. As in XPath 1.0 section 3.7, a '*',
		// "div" or "mod" is an operator only after a token that is not an operator, '@', '::',
		// '(', '[' or ','; otherwise it is a name test, as in "@*" or "child::div".
		static bool EndsWithOperator(string Text)
		{
			string s = TElXPathNode.CutSpaceTail(Text);
			int n = s.Length;
			if (n == 0 || "+-=<>|/@(,[:".IndexOf(s[n - 1]) >= 0)
				return true;
			// "2*" counts as ending with an operator, so in "2*-3" the '-' is unary. "@*" does
			// not, so in "@* - 1" the '-' is a binary minus.
			if (s[n - 1] == '*')
				return !EndsWithOperator(s.Substring(0, n - 1));
			// The character check before "div" or "mod" keeps a name such as "indiv" from
			// matching. "a div" gives true because its prefix "a" is not an operator.
			if (n >= 3 && (s.EndsWith("div") || s.EndsWith("mod")) && (n == 3 || !(char.IsLetterOrDigit(s[n - 4]) || ".-_".IndexOf(s[n - 4]) >= 0)))
				return !EndsWithOperator(s.Substring(0, n - 3));
			return false;
		}
		
		
		/// <summary>
		/// Operands sit at even indexes and operator codes at odd ones, so the loop reads the
		/// operator at i and the operand at i+1 and steps by 2. For [5, eoMinus, 2, eoPlus, 1]:
		/// 5-2=3, then 3+1=4, and then i=5 exceeds Count-2=3.
		/// </summary>
		public TElNumber GetResNumber(TElXMLDOMNode Context, ArrayList List)
		{
			TElAdditiveExprNode lpSelf = this;
			TElNumber result = new TElNumber();
			result.m_bIsNaN = false;
			int eval_type = 0;
			ArrayList EvaluatedList = null;
			TElBoolean EvaluatedBoolean = null;
			TElNumber EvaluatedNumber = null;
			TElString EvaluatedString = null;
			(m_listChields[0] as TElXPathNode).GetResult(Context, List, ref eval_type, ref EvaluatedList, ref EvaluatedBoolean, ref EvaluatedNumber, ref EvaluatedString);
			// Types 0, 1 and 3 go through number_func; any other eval_type keeps the
			// EvaluatedNumber that GetResult filled in.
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
			// A NaN first operand returns at once, and the remaining operands are not evaluated.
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
					if ((short) (m_listChields[i]) == (short) (SBXMLPath.EExprOperator.eoPlus)) 
					{
						result.SetReal(result.GetReal() + EvaluatedNumber.GetReal());
					}
					else 
					{
						if ((short) (m_listChields[i]) == (short) (SBXMLPath.EExprOperator.eoMinus)) 
						{
							result.SetReal(result.GetReal() - EvaluatedNumber.GetReal());
						}
						else 
						{
							result.m_bIsNaN = true;
						}
					}
				}
				// Each round's evaluation objects are passed to FreeAndNil before the NaN check
				// can end the loop.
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
