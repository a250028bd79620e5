/*
 * Splits an XPath expression at its top-level "=" and "!=" operators and evaluates the resulting
 * chain of comparisons. CreateNode scans the query, skipping quoted text and anything nested in
 * parentheses or brackets, and parses each operand with TElRelationalExprNode.CreateNode. It
 * stores operands and operator codes alternately in m_listChields: operand, code, operand, and so
 * on, with 1 for "=" and 2 for "!=". When no operator is found, the single relational-level node
 * is returned instead. GetResBoolean reads that layout pair by pair and compares the values by
 * kind: node list, boolean, number or string.
 */
using System;
using System.Collections.Generic;
using SBASN1;
using SBUtils;
using SBXMLDefs;
using SBCustomCertStorage;
using SBCryptoProv;
using System.Collections;
using SBXMLCore;
#region Used namespaces

using SBXMLDefs;

using SBXMLCore;

using SBXMLPath;

using System.Collections;

using System.Collections.Generic;


#endregion Used namespaces

namespace SBXMLPath
{
    [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public class TElEqualityExprNode : TElXPathNode
    {
        public TElEqualityExprNode(TElXPath XPath) : 
                base(XPath)
        {
            // Node type 11 is one of the codes that the or-node, and-node and predicate evaluators
            // pass to GetResultBoolean.
            m_iNodeType = 11;
        } // TElEqualityExprNode.Create

        public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
        {
            TElXPathNode Result = null;
            string streambuff;
            int Begin_Pos = 1;
            int apostrophe_pos;
            int quote_pos;
            // An '=' inside a function argument or a predicate leaves these counts nonzero, so it
            // stays with its operand.
            int Dep_Count = 0;
            int Sqw_Count = 0;
            int i;
            TElXPathNode Chield = null;
            // Quote positions of -1 mean no quote is open; an '=' inside a literal is never
            // treated as an operator.
            apostrophe_pos = -1;
            quote_pos = -1;
            Dep_Count = 0;
            Sqw_Count = 0;
            i = 1;
            while (i <= SBUtils.__Global.ElLength(sQuery))
            {
                if (apostrophe_pos != -1)
                {
                    if (SBUtils.__Global.ElGetChar(sQuery, i) == '\'')
                        apostrophe_pos = -1;
                }
                else if (quote_pos != -1)
                {
                    if (SBUtils.__Global.ElGetChar(sQuery, i) == '\"')
                        quote_pos = -1;
                }
                else
                {
                    switch (SBUtils.__Global.ElGetChar(sQuery, i))
                    {
                        case '\'':

                            apostrophe_pos = i;
                            break;
                        case '\"':

                            quote_pos = i;
                            break;
                        case '(':

                            Dep_Count++;
                            break;
                        case ')':

                            Dep_Count--;
                            break;
                        case '[':

                            Sqw_Count++;
                            break;
                        case ']':

                            Sqw_Count--;
                            break;
                        // The test below splits at '=' unless one of these holds: the operator
                        // starts the current piece (an '=' at its first position, or a "!=" at its
                        // first two), the '=' is the last character of the query, it follows '<'
                        // or '>' (so "<=" and ">=" stay whole for the relational level), or
                        // nesting is nonzero.
                        case '=':

							// mean '=' or '!='
		                    
                            if (!(((i - Begin_Pos + 1 <= 2) && ((i - Begin_Pos + 1 <= 1) || (SBUtils.__Global.ElGetChar(sQuery, i - 1) == '!'))) || (i >= SBUtils.__Global.ElLength(sQuery)) || ((SBUtils.__Global.ElGetChar(sQuery, i - 1) != '!') && ((SBUtils.__Global.ElGetChar(sQuery, i - 1) == '<') || (SBUtils.__Global.ElGetChar(sQuery, i - 1) == '>'))) || (Dep_Count != 0) || (Sqw_Count != 0)))
                            {
                                // For "!=" one character fewer is copied, so the '!' is left out.
                                // Example: in "a != b" the '=' is at 4, and ElCopy(sQuery, 1, 2)
                                // gives "a ", trimmed to "a". For "a=b" the '=' is at 2, and
                                // ElCopy(sQuery, 1, 1) gives "a".
                                if (SBUtils.__Global.ElGetChar(sQuery, i - 1) == '!')
                                    streambuff = TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(SBUtils.__Global.ElCopy(sQuery, Begin_Pos, (i - 1) - Begin_Pos)));
                                else
                                    streambuff = TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(SBUtils.__Global.ElCopy(sQuery, Begin_Pos, i - Begin_Pos)));
                                // The equality node is created only at the first operator found.
                                if (Result == null)
                                    Result = new TElEqualityExprNode(XPath);
                                Chield = TElRelationalExprNode.CreateNode(streambuff, XPath);
                                // If an operand fails to parse, the partial node is destroyed and
                                // the whole query yields null.
                                if (Chield == null)
                                {
                                    TElXPathNode.DestroyNode(Result);
                                    Result = null;
                                    return Result;
                                }
                                Result.m_listChields.Add(Chield);
                                // The operator code follows its left operand as an Int16, which
                                // GetResBoolean reads back as short.
                                if (SBUtils.__Global.ElGetChar(sQuery, i - 1) == '!')
                                    Result.m_listChields.Add((Int16)(2));
                                else
                                    Result.m_listChields.Add((Int16)(1));
                                // The next operand starts right after the '=', and continue skips
                                // the i++ below. In "a != b" the next piece is " b", starting at
                                // position 5.
                                i++;
                                Begin_Pos = i;
                                continue;
                            }
                            break;
                    }
                }
                i++;
            }
            // The text left after the last operator becomes the final operand, so the children
            // always end with an operand. With no split, the whole query is parsed.
            streambuff = TElXPathNode.CutSpaceHead(SBUtils.__Global.ElCopy(sQuery, Begin_Pos, i - Begin_Pos));
            Chield = TElRelationalExprNode.CreateNode(streambuff, XPath);
            if (Chield != null)
            {
                // An equality node built here therefore holds an odd number of children, at least
                // three.
                if (Result != null)
                    Result.m_listChields.Add(Chield);
                else
                    Result = Chield;
            }
            else
            {
                TElXPathNode.DestroyNode(Result);
                Result = null;
                return Result;
            }
            return Result;
        } // TElEqualityExprNode.CreateNode

        /// <summary>
        /// Evaluates a chain of comparisons left to right, each link's result becoming the next
        /// left operand, so "a = b = c" is "(a = b) = c". A node set holds when any of its nodes
        /// does. The first child is always treated as an operand.
        /// </summary>
        public TElBoolean GetResBoolean(SBXMLCore.TElXMLDOMNode Context, ArrayList List) {
			TElBoolean Result = new TElBoolean();
			Result.m_bValue = true;
			Result.m_bIsNaN = false;

			// lvls_pre tells which of the *_pre values holds the left operand: 0 for a list, 1 a
			// boolean, 2 a number, 3 a string, as the branches below read them.
			int lvls_pre = default(int);
            ArrayList lv_list_pre = default(ArrayList);
            TElBoolean lv_boolean_pre = default(TElBoolean);
            TElNumber lv_number_pre = default(TElNumber);
            TElString lv_string_pre = default(TElString);
			(m_listChields[0] as TElXPathNode).GetResult(Context, List, ref lvls_pre, ref lv_list_pre, ref lv_boolean_pre, ref lv_number_pre, ref lv_string_pre);

			// Children at odd indexes are operator codes; the right operand of each code is at i +
			// 1.
			int i = 1;
			int lvri = default(int);
			ArrayList lv_list = default(ArrayList);
            TElBoolean lv_boolean = default(TElBoolean);
            TElNumber lv_number = default(TElNumber);
            TElString lv_string = default(TElString);
			
			// With three children the loop runs once (i = 1); with five it runs twice (i = 1, then
			// 3).
			while (i <= (m_listChields.Count - 2)) {

				(m_listChields[(i + 1)] as TElXPathNode).GetResult(Context, List, ref lvri, ref lv_list, ref lv_boolean, ref lv_number, ref lv_string);

				// The value is reset to false, so a pairing that no branch below handles counts as
				// not equal.
				Result.m_bValue = false;
				// ne is true for code 2. The node-list branches apply it to each compared pair
				// through "!= ne", which acts as an exclusive or.
				bool ne = (short)(m_listChields[i]) == 2;

				if (lvls_pre == 0) {
					
					// For node list against node list, the result is true if any pair of string
					// values across the two lists holds. A pair that holds ends the scan.
					if (lvri == 0) {
						for (int j = 0; j < lv_list_pre.Count; j++) {
							for (int k = 0; k < lv_list.Count; k++) {
								Result.m_bValue = (string_func(lv_list_pre[j] as TElXMLDOMNode).GetValue() == string_func(lv_list[k] as TElXMLDOMNode).GetValue()) != ne;
								if (Result.m_bValue)
									break;
							}
							if (Result.m_bValue)
								break;
						}
					}
					else if (lvri == 1) {
						// A node list compared with a boolean is converted to a boolean as a whole;
						// with a number or string, any node converted to that kind may match.
						lv_boolean_pre = boolean_func(lv_list_pre);
						Result.m_bValue = ((!lv_boolean.IsNaN()) && (lv_boolean_pre.GetValue() == lv_boolean.GetValue())) != ne;
					}
					else if (lvri == 2) {
						// Each node is converted by number_func and compared with the right-hand
						// number, and the first match ends the scan. An empty list leaves the link
						// false for both "=" and "!=".
						for (int j = 0; j < lv_list_pre.Count; j++) {
							lv_number_pre = number_func(lv_list_pre[j] as TElXMLDOMNode);
							Result.m_bValue = ((!lv_number_pre.IsNaN()) && (!lv_number.IsNaN()) && (lv_number_pre.GetReal() == lv_number.GetReal())) != ne;
							if (Result.m_bValue)
								break;
						}
					}
					else if (lvri == 3) {
						// The same per-node scan applies to strings: each node goes through
						// string_func.
						for (int j = 0; j < lv_list_pre.Count; j++) {
							lv_string_pre = string_func(lv_list_pre[j] as TElXMLDOMNode);
							Result.m_bValue = ((!lv_string_pre.IsNaN()) && (!lv_string.IsNaN()) && (lv_string_pre.GetValue() == lv_string.GetValue())) != ne;
							if (Result.m_bValue)
								break;
						}
					}
				}
				else if (lvls_pre == 1) {
					// A boolean on the left against a node list converts the whole list with
					// boolean_func. ne is applied here, so the later inversion skips this case.
					if (lvri == 0) {
						lv_boolean = boolean_func(lv_list);
						Result.m_bValue = ((!lv_boolean_pre.IsNaN()) && (lv_boolean_pre.GetValue() == lv_boolean.GetValue())) != ne;
					}
					else {
						// Against a number or a string, the right side is converted to a boolean.
						// Two booleans are compared directly.
						if (lvri == 2)
							lv_boolean = boolean_func(lv_number);
						else if (lvri == 3)
							lv_boolean = boolean_func(lv_string);

						if (((!lv_boolean_pre.IsNaN()) && (!lv_boolean.IsNaN()) && (lv_boolean_pre.GetValue() == lv_boolean.GetValue())))
							Result.m_bValue = true;
						else
							Result.m_bValue = false;
					}
				}
				else if (lvls_pre == 2) {
					// A number on the left against a node list converts each node with
					// number_func, and the first match ends the scan.
					if (lvri == 0) {
						for (int j = 0; j < lv_list.Count; j++) {
							lv_number = number_func(lv_list[j] as TElXMLDOMNode);
							Result.m_bValue = ((!lv_number_pre.IsNaN()) && (!lv_number.IsNaN()) && (lv_number_pre.GetReal() == lv_number.GetReal())) != ne;
							if (Result.m_bValue)
								break;
						}
					}
					else if (lvri == 1) {
						// Against a boolean, the left number is converted to a boolean.
						lv_boolean_pre = boolean_func(lv_number_pre);
						if (((!lv_boolean_pre.IsNaN()) && (!lv_boolean.IsNaN()) && (lv_boolean_pre.GetValue() == lv_boolean.GetValue())))
							Result.m_bValue = true;
						else
							Result.m_bValue = false;
					}
					else {
						// Against a string, the string is converted by number_func; two numbers
						// are compared directly. NaN on either side makes the equality false
						// before any "!=" inversion.
						if (lvri == 3)
							lv_number = number_func(lv_string);
						
						if (((!lv_number_pre.IsNaN()) && (!lv_number.IsNaN()) && (lv_number_pre.GetReal() == lv_number.GetReal())))
							Result.m_bValue = true;
						else
							Result.m_bValue = false;
					}
				}
				else if (lvls_pre == 3) {
					// A string on the left against a node list compares it with each node's string
					// value until one matches.
					if (lvri == 0) {
						for (int j = 0; j < lv_list.Count; j++) {
							lv_string = string_func(lv_list[j] as TElXMLDOMNode);
							Result.m_bValue = ((!lv_string_pre.IsNaN()) && (!lv_string.IsNaN()) && (lv_string_pre.GetValue() == lv_string.GetValue())) != ne;
							if (Result.m_bValue)
								break;
						}
					}
					else if (lvri == 1) {
						// Against a boolean, the left string is converted to a boolean.
						lv_boolean_pre = boolean_func(lv_string_pre);
						if (((!lv_boolean_pre.IsNaN()) && (!lv_boolean.IsNaN()) && (lv_boolean_pre.GetValue() == lv_boolean.GetValue())))
							Result.m_bValue = true;
						else
							Result.m_bValue = false;
					}
					else if (lvri == 2) {
						// Against a number, the left string is converted by number_func.
						lv_number_pre = number_func(lv_string_pre);
						if (((!lv_number_pre.IsNaN()) && (!lv_number.IsNaN()) && (lv_number_pre.GetReal() == lv_number.GetReal())))
							Result.m_bValue = true;
						else
							Result.m_bValue = false;
					}
					else if (lvri == 3) {
						// Two strings are compared by value.
						if (((!lv_string_pre.IsNaN()) && (!lv_string.IsNaN()) && (lv_string_pre.GetValue() == lv_string.GetValue())))
							Result.m_bValue = true;
						else
							Result.m_bValue = false;
					}
				}

				// Operator code 2 ("!=") inverts the link's equality result; node sets did so per node.
				if (ne && (lvls_pre != 0) && (lvri != 0))
					Result.m_bValue = !Result.m_bValue;

				// The link's result is the left operand of the next link.
				lvls_pre = 1;
				// Example: in "1 = 1 = 2" the first link compares 1 with 1 and yields true. The
				// second link then compares boolean true with 2 converted by boolean_func.
				lv_boolean_pre = Result.m_bValue ? true_func() : false_func();

				// This moves to the next operator code; its right operand sits one index further
				// on.
				i += 2;
			}

			// The left-side holders are released through FreeAndNil before returning; Result is
			// not one of them.
			object tempObject;
			tempObject = lv_list_pre;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			lv_list_pre = (ArrayList)tempObject;
			tempObject = lv_boolean_pre;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			lv_boolean_pre = (TElBoolean)tempObject;
			tempObject = lv_number_pre;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			lv_number_pre = (TElNumber)tempObject;
			tempObject = lv_string_pre;
			SBUtils.__Global.FreeAndNil(ref tempObject);
			lv_string_pre = (TElString)tempObject;


			return Result;
		} // TElEqualityExprNode.GetResBoolean
    } // TElEqualityExprNode
} // SBXMLPath
