/*
 * Splits an XPath expression at its top-level "and" keywords and evaluates the pieces as a
 * conjunction. CreateNode scans the query once and ignores text inside quotes and anything nested
 * in parentheses or square brackets. It passes each piece to TElEqualityExprNode.CreateNode, and
 * when no keyword is found it returns that single child in place of an and-node. GetResBoolean
 * evaluates the children in order and converts each result to a boolean by its kind. A false child
 * clears the value, and a missing or NaN result marks the whole result NaN.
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
    public class TElAndExprNode : TElXPathNode
    {
        public TElAndExprNode(TElXPath XPath) : 
                base(XPath)
        {
            // Node type 10 is one of the codes that the or-node, and-node and predicate evaluators
            // pass to GetResultBoolean.
            m_iNodeType = 10;
        } // TElAndExprNode.Create

        public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
        {
            TElXPathNode Result = null;
            string streambuff;
            // Begin_Pos is the 1-based start of the current piece; positions run from 1 to
            // ElLength(sQuery), as the loop bound shows.
            int Begin_Pos = 1;
            int apostrophe_pos;
            int quote_pos;
            // Both counters must be zero for a keyword to split, so "f(a and b)" and "x[a and b]"
            // each stay in one piece.
            int Dep_Count = 0;
            int Sqw_Count = 0;
            int i;
            TElXPathNode Chield = null;
            // A quote position of -1 means no quote is open. While one is open, only its closing
            // character is checked, so an "and" inside a string literal never splits the query.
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
                        // The test below accepts "and" only when all of these hold: at least two
                        // characters of the current piece come before the 'a', at least three
                        // characters follow it, the next two are 'n' and 'd', the character before
                        // is a space or ')', the character after "and" is a space or '(', and both
                        // nesting counts are zero. Names such as "band" or "android" therefore
                        // stay whole.
                        case 'a':
                            // mean 'and'

                            if (!((i - Begin_Pos + 1 <= 2) || (i >= (SBUtils.__Global.ElLength(sQuery) - 2)) || (SBUtils.__Global.ElGetChar(sQuery, i + 1) != 'n') || (SBUtils.__Global.ElGetChar(sQuery, i + 2) != 'd') || ((SBUtils.__Global.ElGetChar(sQuery, i - 1) != ' ') && (SBUtils.__Global.ElGetChar(sQuery, i - 1) != ')')) || ((SBUtils.__Global.ElGetChar(sQuery, i + 3) != ' ') && (SBUtils.__Global.ElGetChar(sQuery, i + 3) != '(')) || (Dep_Count != 0) || (Sqw_Count != 0)))
                            {
                                // Example: in "x and y" the 'a' is at 3, so the piece is
                                // ElCopy(sQuery, 1, 2) = "x ", trimmed to "x". i then jumps by 3
                                // to 6, the space after the keyword, which starts the next piece.
                                streambuff = TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(SBUtils.__Global.ElCopy(sQuery, Begin_Pos, i - Begin_Pos)));
                                // The and-node is created only at the first split, so a query
                                // without the keyword never allocates one.
                                if (Result == null)
                                    Result = new TElAndExprNode(XPath);
                                Chield = TElEqualityExprNode.CreateNode(streambuff, XPath);
                                // If any piece fails to parse, the whole query fails: the partial
                                // node is destroyed and null is returned.
                                if (Chield == null)
                                {
                                    TElXPathNode.DestroyNode(Result);
                                    Result = null;
                                    return Result;
                                }
                                Result.m_listChields.Add(Chield);
                                i += 3;
                                Begin_Pos = i;
                                // continue skips the i++ below, because i already points past the
                                // keyword.
                                continue;
                            }
                            break;
                    }
                }
                i++;
            }
            // After the loop i is ElLength + 1, so this copies everything from the last split to
            // the end. With no split, it copies the whole query.
            streambuff = TElXPathNode.CutSpaceHead(SBUtils.__Global.ElCopy(sQuery, Begin_Pos, i - Begin_Pos));
            Chield = TElEqualityExprNode.CreateNode(streambuff, XPath);
            if (Chield != null)
            {
                // After a split, the last piece becomes the final child. Otherwise the
                // equality-level node is returned directly, so the tree never gets an and-node
                // with one child.
                if (Result != null)
                    Result.m_listChields.Add(Chield);
                else
                    Result = Chield;
            }
            else
            {
                // If the last piece fails to parse, any children built so far are discarded with
                // the node.
                TElXPathNode.DestroyNode(Result);
                Result = null;
                return Result;
            }
            return Result;
        } // TElAndExprNode.CreateNode

        public TElBoolean GetResBoolean(SBXMLCore.TElXMLDOMNode Context, ArrayList List)
        {
            int rtype = default(int);
            TElBoolean Result = new TElBoolean();
            // Evaluation starts from true, so an and-node with no children yields true. Each child
            // can only lower the value to false or mark it NaN.
            Result.m_bValue = true;
            Result.m_bIsNaN = false;
            int i = default(int);
            int i_max = (m_listChields.Count);
            for (i = 0; i <= (i_max - 1); i++)
            {
                // A NaN flag from the previous child ends the loop. A false child does not, so
                // later children are still evaluated.
                if (Result.IsNaN())
                    break;
                {
                    ArrayList tmp_res_list = null;
                    TElBoolean tmp_res_boolean = null;
                    TElNumber tmp_res_number = null;
                    TElString tmp_res_string = null;
                    switch (((TElXPathNode)m_listChields[i]).m_iNodeType)
                    {
                        // These node types are evaluated as node lists against a one-element
                        // context list that holds only Context.
                        case 2:
                        case 4:
                        case 5:
                        case 6:


                            rtype = 0;
                            ArrayList newContext = new ArrayList();
                            newContext.Add(Context);
                            tmp_res_list = ((TElXPathNode)m_listChields[i]).GetResultList(newContext);
                            break;
                        // Function calls (20) and variable references (17) report their own result
                        // kind through rtype and fill the matching out-parameter.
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
                        // These types yield numbers. GetResultNumber gets Context plus a
                        // one-element list that holds it.
                        case 13:
                        case 14:
                        case 15:
                        case 19:

                            rtype = 2;
                            newContext = new ArrayList();
                            newContext.Add(Context);
                            tmp_res_number = ((TElXPathNode)m_listChields[i]).GetResultNumber(Context, newContext);
                            break;
                        // Literal nodes (18) yield their string.
                        case 18:

                            rtype = 3;
                            tmp_res_string = ((TElLiteralNode)m_listChields[i]).GetResultString(Context, List);
                            break;
                        case 17:

                            ((TElVariableReferenceNode)m_listChields[i]).GetResult(Context, List, ref rtype, ref tmp_res_list, ref tmp_res_boolean, ref tmp_res_number, ref tmp_res_string);
                            break;
                        default:

                            // Any other node type raises EElXMLPathError.
                            throw new EElXMLPathError("Invalid node type");
                    }
                    // Each kind is converted to a boolean: a number is false only when it equals
                    // 0.0, a node list only when empty, and a string only when its length is zero.
                    // A null or NaN result sets NaN instead. Example: children that yield 3 and ''
                    // leave m_bValue true after the first and false after the second.
                    switch (rtype)
                    {
                        case 2:

                            if ((tmp_res_number != null) && (!tmp_res_number.m_bIsNaN))
                            {
                                if (tmp_res_number.GetReal() == 0.0)
                                    Result.m_bValue = false; 
                            }
                            else
                                Result.m_bIsNaN = true;
                            break;
                        case 1:

                            if ((tmp_res_boolean != null) && (!tmp_res_boolean.IsNaN()))
                            {
                                if (!tmp_res_boolean.GetValue())
                                    Result.m_bValue = false; 
                            }
                            else
                                Result.m_bIsNaN = true;
                            break;
                        case 0:

                            if (tmp_res_list != null)
                            {
                                if (tmp_res_list.Count == 0)
                                    Result.m_bValue = false;
                            }
                            else
                                Result.m_bIsNaN = true;
                            break;
                        case 3:

                            if ((tmp_res_string != null) && (!tmp_res_string.IsNaN()))
                            {
                                if (SBUtils.__Global.ElLength(tmp_res_string.GetValue()) == 0)
                                    Result.m_bValue = false;
                            }
                            else
                                Result.m_bIsNaN = true;
                            break;
                    } // switch
                }
            }
            return Result;
        } // TElAndExprNode.GetResBoolean
    } // TElAndExprNode
} // SBXMLPath
