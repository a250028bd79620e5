/*
 * Splits an XPath expression at its top-level "or" keywords and evaluates the pieces as a
 * disjunction. CreateNode parses like the and-node parser. It skips quoted text and anything
 * nested in parentheses or brackets, hands each piece to TElAndExprNode.CreateNode, and returns
 * that single child itself when no keyword is found. GetResBoolean converts each child's result to
 * a boolean by its kind and sets the value when any child is true.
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
    public class TElOrExprNode : TElXPathNode
    {
        public TElOrExprNode(TElXPath XPath) : 
                base(XPath)
        {
            // Node type 9 is one of the codes that the or-node, and-node and predicate evaluators
            // pass to GetResultBoolean.
            m_iNodeType = 9;
        } // TElOrExprNode.Create

        public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
        {
            TElXPathNode Result = null;
            string streambuff = null;
            int Begin_Pos = 1;
            int apostrophe_pos;
            int quote_pos;
            // Both counters must be zero for "or" to split, so "f(a or b)" and "x[a or b]" stay
            // whole.
            int Dep_Count = 0;
            int Sqw_Count = 0;
            int i;
            TElXPathNode Chield = null;
            // A quote position of -1 means no quote is open; an "or" inside a literal is skipped.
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
                        // The test accepts "or" only when all of these hold: at least two
                        // characters of the current piece come before the 'o', at least three
                        // characters follow it, the next is 'r', the character before is a space
                        // or ')', the character after "or" is a space or '(', and nesting is zero.
                        // Names such as "for" or "order" are therefore not split.
                        case 'o':
                            // mean 'or'

                            if (!((i - Begin_Pos + 1 <= 2) || (i >= (SBUtils.__Global.ElLength(sQuery) - 2)) || (SBUtils.__Global.ElGetChar(sQuery, i + 1) != 'r') || ((SBUtils.__Global.ElGetChar(sQuery, i - 1) != ' ') && (SBUtils.__Global.ElGetChar(sQuery, i - 1) != ')')) || ((SBUtils.__Global.ElGetChar(sQuery, i + 2) != ' ') && (SBUtils.__Global.ElGetChar(sQuery, i + 2) != '(')) || (Dep_Count != 0) || (Sqw_Count != 0)))
                            {
                                // Example: in "a or b" the 'o' is at 3, so ElCopy(sQuery, 1, 2)
                                // gives "a ", trimmed to "a". i += 2 then moves to 5, the space
                                // after "or", where the next piece starts.
                                streambuff = TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(SBUtils.__Global.ElCopy(sQuery, Begin_Pos, i - Begin_Pos)));
                                // The or-node is created only at the first split.
                                if (Result == null)
                                    Result = new TElOrExprNode(XPath);
                                Chield = TElAndExprNode.CreateNode(streambuff, XPath);
                                // If a piece fails to parse, the partial node is destroyed and
                                // null is returned.
                                if (Chield == null)
                                {
                                    TElXPathNode.DestroyNode(Result);
                                    Result = null;
                                    return Result;
                                }
                                Result.m_listChields.Add(Chield);
                                i += 2;
                                Begin_Pos = i;
                                continue;
                            }
                            break;
                    }
                }
                i++;
            }
            // After the loop i is ElLength + 1, so the rest of the query becomes the last piece,
            // or the whole query when nothing split.
            streambuff = TElXPathNode.CutSpaceHead(SBUtils.__Global.ElCopy(sQuery, Begin_Pos, i - Begin_Pos));
            Chield = TElAndExprNode.CreateNode(streambuff, XPath);
            if (Chield != null)
            {
                // Without a split, the and-level node is returned directly instead of an or-node
                // with one child.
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
        } // TElOrExprNode.CreateNode

        public TElBoolean GetResBoolean(SBXMLCore.TElXMLDOMNode Context, ArrayList List)
        {
            int rtype = default(int);
            TElBoolean Result = new TElBoolean();
            // Evaluation starts from false, so an or-node with no children yields false. Children
            // can only raise the value to true or mark it NaN.
            Result.m_bValue = false;
            Result.m_bIsNaN = false;
            int i = default(int);
            int i_max = (m_listChields.Count);
            for (i = 0; i <= (i_max - 1); i++)
            {
                // A NaN flag ends the loop. A true child does not, so later children are still
                // evaluated.
                if (Result.IsNaN())
                    break;
                {
                    ArrayList tmp_res_list = null;
                    TElBoolean tmp_res_boolean = null;
                    TElNumber tmp_res_number = null;
                    TElString tmp_res_string = null;
                    switch (((TElXPathNode)m_listChields[i]).m_iNodeType)
                    {
                        // These types are evaluated as node lists against a one-element context
                        // list that holds Context.
                        case 2:
                        case 4:
                        case 5:
                        case 6:


                            rtype = 0;
                            ArrayList newContext = new ArrayList();
                            newContext.Add(Context);
                            tmp_res_list = ((TElXPathNode)m_listChields[i]).GetResultList(newContext);
                            break;
                        // Function calls (20) and variable references (17) report their result
                        // kind through rtype.
                        case 20:

                            ((TElFunctionCallNode)m_listChields[i]).GetResult(Context, List, ref rtype, ref tmp_res_list, ref tmp_res_boolean, ref tmp_res_number, ref tmp_res_string);
                            break;
                        // Types 9 to 12, which include the or-, and- and equality-node codes, are
                        // evaluated as booleans.
                        case 9:
                        case 10:
                        case 11:
                        case 12:


                            rtype = 1;
                            tmp_res_boolean = ((TElXPathNode)m_listChields[i]).GetResultBoolean(Context, List);
                            break;
                        // These types yield numbers, evaluated with Context and a one-element list
                        // that holds it.
                        case 13:
                        case 14:
                        case 15:
                        case 19:

                            rtype = 2;
                            newContext = new ArrayList();
                            newContext.Add(Context);
                            tmp_res_number = ((TElXPathNode)m_listChields[i]).GetResultNumber(Context, newContext);
                            break;
                        case 18:

                            // Literal nodes (18) yield their string.
                            rtype = 3;
                            tmp_res_string = ((TElLiteralNode)m_listChields[i]).GetResultString(Context, List);
                            break;
                        case 17:

                            ((TElVariableReferenceNode)m_listChields[i]).GetResult(Context, List, ref rtype, ref tmp_res_list, ref tmp_res_boolean, ref tmp_res_number, ref tmp_res_string);
                            break;
                        default:

                            throw new EElXMLPathError("Invalid node type");
                    }
                    // A number counts as true when non-zero, a boolean by its value, and a node
                    // list when non-empty. A null or NaN result of these kinds sets NaN. Example:
                    // children that yield 0 and an empty list leave the value false; a later true
                    // boolean sets it true.
                    switch (rtype)
                    {
                        case 2:

                            if ((tmp_res_number != null) && (!tmp_res_number.m_bIsNaN))
                            {
                                if (tmp_res_number.GetReal() != 0.0)
                                    Result.m_bValue = true; 
                            }
                            else
                                Result.m_bIsNaN = true;
                            break;
                        case 1:

                            if ((tmp_res_boolean != null) && (!tmp_res_boolean.IsNaN()))
                            {
                                if (tmp_res_boolean.GetValue())
                                    Result.m_bValue = true;
                            }
                            else
                                Result.m_bIsNaN = true;
                            break;
                        case 0:

                            if (tmp_res_list != null)
                            {
                                if (tmp_res_list.Count > 0)
                                    Result.m_bValue = true;
                            }
                            else
                                Result.m_bIsNaN = true;
                            // The node list is released once its count has been read.
                            object tempObject;
							tempObject = tmp_res_list; SBUtils.__Global.FreeAndNil(ref tempObject); tmp_res_list = (ArrayList)tempObject;
                            break;
                        case 3:

                            if ((tmp_res_string != null) && (!tmp_res_string.m_bIsNaN))
                            {
                                // A non-empty string sets the value to true.
                                if (SBUtils.__Global.ElLength(tmp_res_string.GetValue()) > 0)
                                    Result.m_bValue = true; 
                            }
                            else
                                Result.m_bIsNaN = false;
                            break;
                    } // switch
                }
            }

            return Result;
        } // TElOrExprNode.GetResBoolean;
    } // TElOrExprNode
} // SBXMLPath
