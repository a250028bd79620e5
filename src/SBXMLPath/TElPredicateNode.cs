/*
 * Parses a run of bracketed XPath predicates such as "[1][x]" and filters a node list through
 * them. CreateNode requires the query to begin with '[' and tracks bracket depth outside quotes.
 * It parses the text inside each top-level bracket pair as one child, using
 * TElOrExprNode.CreateNode. GetResList applies the children in order, each filtering the list the
 * previous one produced. Every child is evaluated once per node, with that node as context and the
 * current list as the list.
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
    public class TElPredicateNode : TElXPathNode
    {
        public TElPredicateNode(TElXPath XPath) : 
                base(XPath)
        {
            // Node type 8 marks a predicate node.
            m_iNodeType = 8;
        } // TElPredicateNode.Create

        public static TElXPathNode CreateNode(string sQuery, TElXPath XPath)
        {
            TElXPathNode Result = null;
            int Dep_Count = 0;
            int Begin_Pos = default(int);
            TElXPathNode Chield = null;
            string streambuff = null;
            int apostrophe_pos;
            int quote_pos;
            int i;
            int i_max;
            // A query shorter than two characters, or one not starting with '[', yields null
            // without building a node.
            if ((SBUtils.__Global.ElLength(sQuery) < 2) || (SBUtils.__Global.ElGetChar(sQuery, 1) != '['))
                return Result;
            apostrophe_pos = -1;
            quote_pos = -1;
            // Dep_Count here counts square brackets only; this scanner does not track parentheses.
            Dep_Count = 0;
            Begin_Pos = 1;
            i_max = (SBUtils.__Global.ElLength(sQuery));
            // i_max is one past the length, so the loop visits positions 1 to ElLength(sQuery).
            i_max++;
            for (i = 1; i < i_max; i++)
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
                        case '[':

                            Dep_Count++;
                            break;
                        case ']':

                            Dep_Count--;
                            // Depth returning to zero closes a top-level predicate. Its inner text
                            // lies between Begin_Pos + 1 and i - 1.
                            if (Dep_Count == 0)
                            {
                                // Example: in "[1][x]" the first ']' is at 3 with Begin_Pos 1,
                                // giving ElCopy(sQuery, 2, 1) = "1". The second ']' is at 6 with
                                // Begin_Pos 4, giving ElCopy(sQuery, 5, 1) = "x".
                                streambuff = TElXPathNode.CutSpaceTail(TElXPathNode.CutSpaceHead(SBUtils.__Global.ElCopy(sQuery, Begin_Pos + 1, i - Begin_Pos - 1)));
                                Chield = TElOrExprNode.CreateNode(streambuff, XPath);
                                // If any predicate body fails to parse, the node built so far is
                                // destroyed and null is returned.
                                if (Chield == null)
                                {
                                    TElXPathNode.DestroyNode(Result);
                                    Result = null;
                                    return Result;
                                }
                                // The predicate node is created only when the first predicate body
                                // has parsed.
                                if (Result == null)
                                    Result = new TElPredicateNode(XPath);
                                Result.m_listChields.Add(Chield);
                                // Begin_Pos moves to the character after ']', where the next '['
                                // is expected.
                                Begin_Pos = i + 1;
                            }
                            break;
                    }
                }
            }
            // The query is accepted only when its last predicate closes at the final character,
            // which leaves Begin_Pos at ElLength + 1 (7 for "[1][x]"). Trailing text as in "[1]x",
            // or an unclosed bracket, leaves it smaller, and the result is discarded.
            if (Begin_Pos != (SBUtils.__Global.ElLength(sQuery) + 1))
            {
                TElXPathNode.DestroyNode(Result);
                Result = null;
            }
            return Result;
        } // TElPredicateNode.CreateNode

        public ArrayList GetResList(ArrayList List)
        {
            int r = default(int);
            ArrayList TemporResList = default(ArrayList);
            TElBoolean bResult = default(TElBoolean);
            TElNumber nResult = default(TElNumber);
            TElString tResult = default(TElString);
            // With no children, the input list object itself is returned. Otherwise each child
            // builds a new list.
            ArrayList Result = List;
            int i = default(int);
            int i_max = (m_listChields.Count);
            for (i = 0; i < i_max; i++)
            {
                // Each child filters only the nodes kept by the previous child, so a later
                // position test counts among the survivors.
                ArrayList SourceList = Result;
                Result = new ArrayList();
                int k = default(int);
            	int list_count;
                
            	list_count = SourceList.Count;
            
                // k is the node's 0-based index in SourceList; every child sees the node as
                // context and SourceList as the list.
                for (k = 0; k < list_count; k++)
                {
                    object tempObject;
                    switch (((TElXPathNode)m_listChields[i]).m_iNodeType)
                    {
                        // Function calls and variable references report their result kind through
                        // r, and one branch below handles it.
                        case 17:
                        case 20:

                            if (((TElXPathNode)m_listChields[i]).m_iNodeType == 20)
                                ((TElFunctionCallNode)m_listChields[i]).GetResult((SourceList[k] as TElXMLDOMNode), SourceList, ref r, ref TemporResList, ref bResult, ref nResult, ref tResult);
                            else
                                ((TElVariableReferenceNode)m_listChields[i]).GetResult((SourceList[k] as TElXMLDOMNode), SourceList, ref r, ref TemporResList, ref bResult, ref nResult, ref tResult);
                            switch (r)
                            {
                                // For a node-list result, the node is kept when the list is
                                // non-empty, and the list is then released.
                                case 0:

                                    if ((TemporResList != null) && (TemporResList.Count > 0))
                                        Result.Add(SourceList[k]);
                                    if (TemporResList != null)
                                    {
                                        tempObject = TemporResList; SBUtils.__Global.FreeAndNil(ref tempObject); TemporResList = tempObject as ArrayList;
                                    }
                                    break;
                                // For a boolean result, the node is kept when it is true.
                                case 1:

                                    if ((bResult != null) && (!bResult.IsNaN()) && bResult.GetValue())
                                        Result.Add(SourceList[k]);
                                    break;
                                case 2:

                                    // A number result acts as a 1-based position: the node is kept
                                    // only when the result is an integer between 1 and
                                    // SourceList.Count that equals k + 1. Example: with four nodes
                                    // and a result of 2, only k = 1, the second node, is kept; a
                                    // result of 5 keeps none.
                                    if ((nResult != null) && (!nResult.m_bIsNaN) && (nResult.IsInteger()) && (SourceList.Count > (nResult.GetInteger() - 1)) && ((nResult.GetInteger() - 1) >= 0) && (k == (nResult.GetInteger() - 1)))
                                        Result.Add(SourceList[k]);
                                    break;
                                case 3:

                                    // For a string result, the node is kept when its NodeValue
                                    // equals the string.
                                    if ((tResult != null) && (!tResult.IsNaN()) && ((SourceList[k] as TElXMLDOMNode).NodeValue == tResult.GetValue()))
                                        Result.Add(SourceList[k]);
                                    break;
                            }
                            break;
                        case 13:
                        case 14:
                        case 15:
                        case 19:

                            // Numeric node types follow the same position rule. They are evaluated
                            // per node, so the position may differ from node to node.
                            TElNumber number_res = ((TElXPathNode)m_listChields[i]).GetResultNumber((SourceList[k] as TElXMLDOMNode), SourceList);
                            if ((number_res != null) && (!number_res.m_bIsNaN) && (number_res.IsInteger()) && (SourceList.Count > (number_res.GetInteger() - 1)) && ((number_res.GetInteger() - 1) >= 0) && (k == (number_res.GetInteger() - 1)))
                                Result.Add(SourceList[k]);
							tempObject = number_res; SBUtils.__Global.FreeAndNil(ref tempObject); number_res = tempObject as TElNumber;
                            break;
                        case 9:
                        case 10:
                        case 11:
                        case 12:

                            // Boolean node types keep the node when they yield true; the result
                            // object is released afterwards.
                            TElBoolean boolean_res = ((TElXPathNode)m_listChields[i]).GetResultBoolean((SourceList[k] as TElXMLDOMNode), SourceList);
                            if ((boolean_res != null) && (!boolean_res.IsNaN()) && boolean_res.GetValue())
                                Result.Add(SourceList[k]);
							tempObject = boolean_res; SBUtils.__Global.FreeAndNil(ref tempObject); boolean_res = tempObject as TElBoolean;
                            break;
                        case 2:
                        case 4:
                        case 5:
                        case 6:

                            // These types are evaluated from a one-element context holding only
                            // the current node. The node is kept when the selection is non-empty,
                            // and both lists are then released.
                            ArrayList newContext = new ArrayList();
    						newContext.Add(SourceList[k]);
    						ArrayList list_res = ((TElXPathNode)m_listChields[i]).GetResultList(newContext);
    						if ((list_res != null) && (list_res.Count > 0))
    							Result.Add(SourceList[k]);
    						
							tempObject = list_res; SBUtils.__Global.FreeAndNil(ref tempObject); list_res = tempObject as ArrayList;
    						tempObject = newContext; SBUtils.__Global.FreeAndNil(ref tempObject); newContext = tempObject as ArrayList;
                            break;
                        case 18:

                            // A literal (18) is compared directly with the node's NodeValue,
                            // without going through a result object.
                            if ((SourceList[k] as TElXMLDOMNode).NodeValue == ((TElLiteralNode)m_listChields[i]).sLiteral)
                                Result.Add(SourceList[k]);
                            break;
                        default:

                            // Any other node type raises EElXMLPathError.
                            throw new EElXMLPathError("Invalid node type");
                    }
                }
            }
            return Result;
        } // TElPredicateNode.GetResList
    } // TElPredicateNode
} // SBXMLPath
