/*
 * Parses XPath query text into a tree of node objects and evaluates that tree against lists of XML
 * DOM nodes. Parsing works top-down. A union splits at top-level '|' into path expressions. Each
 * path expression is a location path (absolute or relative), or a filter expression followed by a
 * relative path. A relative path splits at top-level '/' into steps, each with an axis, a node
 * test and an optional predicate. CreateNode returns null for text it cannot parse. Evaluation
 * runs through GetResList: each node passes a list of context nodes down its children in order and
 * returns the combined list, or null when a child fails, which the callers here pass straight up.
 */
using System;
using SBUtils;
using SBXMLCore;

namespace SBXMLPath
{

	/// <summary>
	/// Union of path expressions; it is built only when the query has a top-level '|', so a query
	/// without one yields the path expression node itself.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElUnionExprNode : TElXPathNode
	{
		/// <summary>
		/// Scans the trimmed query one 1-based character at a time, cutting it at each '|' outside
		/// quotes, parentheses and brackets; each piece must parse as a path expression. For "a |
		/// b[x|y]" the pieces are "a" and "b[x|y]", because the '|' inside the brackets is skipped.
		/// </summary>
		static public TElXPathNode CreateNode(string sQuery, TElXPath XPath)
		{
			TElXPathNode Result = null;
			// A quote position other than -1 means the scan is inside a literal of that quote
			// kind; the two counters track open '(' and '[' depth, and nStartPos is where the
			// current piece begins.
			int nStringQuotePos = -1, nDblStringQuotePos = -1, nGroupCloseBraceCount = 0, nIndexCloseBraceCount = 0, nStartPos = 1;
			sQuery = TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(sQuery));
			int len = __Global.ElLength(sQuery);
			for (int i = 1; i <= len; i++)
			{
				// Inside a literal every character is skipped until the matching quote, so '|',
				// brackets and parentheses within strings never split the query.
				if (nStringQuotePos != -1)
				{
					if (__Global.ElGetChar(sQuery, i) == '\'')
						nStringQuotePos = -1;
					continue;
				}
				if (nDblStringQuotePos != -1)
				{
					if (__Global.ElGetChar(sQuery, i) == '"')
						nDblStringQuotePos = -1;
					continue;
				}
				char CurChar = __Global.ElGetChar(sQuery, i);
				if (CurChar == '\'')
				{
					nStringQuotePos = i;
					continue;
				}
				if (CurChar == '"')
				{
					nDblStringQuotePos = i;
					continue;
				}
				if (CurChar == '|')
				{
					// A trailing '|' leaves no right operand, so the whole query is rejected.
					if (i == __Global.ElLength(sQuery))
					{
						Result = null;
						return Result;
					}
					// A '|' nested in a group or predicate belongs to an inner expression and is
					// passed over.
					if ((nGroupCloseBraceCount == 0) && (nIndexCloseBraceCount == 0))
					{
						TElXPathNode UnionNode = TElPathExprNode.CreateNode(TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(__Global.ElCopy(sQuery, nStartPos, i-nStartPos))), XPath);
						if (UnionNode != null)
						{
							// The union node is created only at the first split, so no wrapper
							// exists for a query with a single operand.
							if (Result==null)
								Result = new TElUnionExprNode(XPath);
							Result.m_listChields.Add(UnionNode); 
							nStartPos = i+1;
						}
						else
						{
							// One operand that fails to parse rejects the whole union.
							TElXPathNode.DestroyNode(Result);
							Result = null;
							return Result;
						}
					}
					continue;
				}
				if (CurChar == '(')
				{
					nGroupCloseBraceCount++;
					continue;
				}
				if (CurChar == ')')
				{
					nGroupCloseBraceCount--;
					continue;
				}
				if (CurChar == '[')
				{
					nIndexCloseBraceCount++;
					continue;
				}
				if (CurChar == ']')
				{
					nIndexCloseBraceCount--;
				}
			}
			// The text after the last split is the final operand; if it is blank, as for an empty
			// or all-space query, the result is null.
			if (__Global.ElLength(TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(__Global.ElCopy(sQuery, nStartPos, __Global.ElLength(sQuery)-(nStartPos-1))))) == 0)
			{
				TElXPathNode.DestroyNode(Result);
				Result = null;
				return Result;
			}
			else
			{
				TElXPathNode PathExprNode = TElPathExprNode.CreateNode(TElXPathNode.CutSpaceHead(TElXPathNode.CutSpaceTail(__Global.ElCopy(sQuery, nStartPos, __Global.ElLength(sQuery)-(nStartPos-1)))), XPath);
				// With no '|' seen, Result is still null and the single path expression is
				// returned unwrapped.
				if (Result != null)
				{
					if (PathExprNode != null)
						Result.m_listChields.Add(PathExprNode);
					else
					{
						TElXPathNode.DestroyNode(Result);
						Result = null;
					}
				}
				else
					Result = PathExprNode;
				return Result;
			}
		}

		/// <summary>
		/// Node kind code 2 marks a union; the path expression, absolute path, relative path and
		/// step constructors here use 3, 5, 6 and 7.
		/// </summary>
		public TElUnionExprNode(TElXPath XPath) : base(XPath)
		{
			m_iNodeType = 2;
		}


		/// <summary>
		/// Evaluates every branch against the same context list, concatenates the results, then
		/// sorts them and drops repeats, so a node matched by two branches appears once.
		/// </summary>
		public System.Collections.ArrayList GetResList(System.Collections.ArrayList List)
		{
			System.Collections.ArrayList Result = new System.Collections.ArrayList();
			int len = m_listChields.Count-1;
			for (int i = 0; i <= len; i++)
			{
				System.Collections.ArrayList TmpList = (m_listChields[i] as TElXPathNode).GetResultList(List);
				// A failing branch fails the union: the partial list is released through
				// FreeAndNil and the reference it leaves is returned.
				if (TmpList == null)
				{
					object TempObject;
					TempObject = Result;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					Result = TempObject as System.Collections.ArrayList;
					return Result;
				}
				int len1 = TmpList.Count-1;
				for (int j = 0; j <= len1; j++)
				{
					Result.Add(TmpList[j]);
				}
			}
			// TNodesSortFunc is the same comparer the step node uses to put its results in
			// document order.
			TNodesSortFunc SortClass = new TNodesSortFunc();
			Result.Sort(SortClass);
			// Repeats are removed by reference once sorting has put equal nodes side by side. For
			// [n1, n2, n1] the sort gives [n1, n1, n2] and the loop leaves [n1, n2]. The index
			// advances only when nothing was removed.
			object DupObject = null;
			int i1 = 0;
			while (i1 < Result.Count)
			{
				if (Result[i1] == DupObject)
					Result.RemoveAt(i1);
				else
				{
					DupObject = Result[i1];
					i1++;
				}
			}
			return Result;
		}
	}

	/// <summary>
	/// A filter expression followed by a relative location path; CreateNode gives it exactly two
	/// children, the filter first and the path second, which GetResList relies on.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElPathExprNode : TElXPathNode
	{
		/// <summary>
		/// Tries a location path first and falls back to a filter expression, which hands back
		/// through RelativeLocationPath the text it did not consume.
		/// </summary>
		static public TElXPathNode CreateNode(string sQuery, TElXPath XPath)
		{
			TElXPathNode LocationPathNode = TElLocationPathNode.CreateNode(sQuery, XPath);
			if (LocationPathNode == null)
			{
				string RelativeLocationPath = null;
				TElXPathNode FilterExprNode = TElFilterExprNode.CreateNode(sQuery, ref RelativeLocationPath, XPath);
				if (FilterExprNode == null)
					return LocationPathNode;
				// A filter expression with nothing after it stands alone, without a
				// TElPathExprNode around it.
				if (__Global.ElLength(RelativeLocationPath) == 0)
					LocationPathNode = FilterExprNode;
				else
				{
					// Only a '/' may join the filter to a path; any other leftover text rejects
					// the query.
					if (__Global.ElGetChar(RelativeLocationPath, 1) == '/')
					{
						// One '/' is stripped. If the leftover is "//x", the rest is "/x", whose
						// empty first step the relative path parser turns into
						// descendant-or-self::node(), giving '//' its meaning.
						RelativeLocationPath = __Global.ElCopy(RelativeLocationPath, 2, __Global.ElLength(RelativeLocationPath)-1);
						

						LocationPathNode = new TElPathExprNode(XPath);
						LocationPathNode.m_listChields.Add(FilterExprNode);
						FilterExprNode = TElRelativeLocationPathNode.CreateNode(RelativeLocationPath, XPath);
						if (FilterExprNode != null)
							LocationPathNode.m_listChields.Add(FilterExprNode);
						else
						{
							// If the path part fails, the new node and the filter it already holds
							// are discarded together.
							TElXPathNode.DestroyNode(LocationPathNode);
							LocationPathNode = null;
						}
					}
					else
						LocationPathNode = null;
				}
			}
			return LocationPathNode;
		}

		public TElPathExprNode(TElXPath XPath) : base(XPath)
		{
			m_iNodeType = 3;
		}

		/// <summary>
		/// Runs the filter for each context node separately and feeds the nodes it yields into the
		/// path child, appending the results in context order; this method neither sorts nor
		/// removes repeats.
		/// </summary>
		public System.Collections.ArrayList GetResList(System.Collections.ArrayList List)
		{
			System.Collections.ArrayList Result = new System.Collections.ArrayList();
			int len = List.Count-1;
			for (int i = 0; i <= len; i++)
			{
				System.Collections.ArrayList SrcList = new System.Collections.ArrayList();
				SrcList.Add(List[i]);
				// Child 0 is the filter expression, given a one-node context list built just
				// above.
				System.Collections.ArrayList DestList = (m_listChields[0] as TElXPathNode).GetResultList(SrcList);
				if (DestList == null)
				{
					object TempObject;
					TempObject = Result;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					Result = TempObject as System.Collections.ArrayList;
					return Result;
				}
				// An empty filter result adds nothing, so the path child runs only when there is
				// something to start from.
				if (DestList.Count >0)
				{
					// Child 1, the relative path, starts from all nodes the filter gave for this
					// one context node.
					System.Collections.ArrayList ChildList = (m_listChields[1] as TElXPathNode).GetResultList(DestList);
					if (ChildList == null)
					{
						object TempObject;
						TempObject = Result;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						Result = TempObject as System.Collections.ArrayList;
						return Result;
					}
					int len1 = ChildList.Count-1;
					for (int j = 0; j <= len1; j++)
					{
						Result.Add(ChildList[j]);
					}
				}
				else
				{
					int len2 = DestList.Count-1;
					for (int j = 0; j <= len2; j++)
					{
						Result.Add(DestList[j]);
					}
				}
			}
			return Result;
		}
	}

	/// <summary>
	/// Only a dispatcher: CreateNode returns an absolute or relative path node and never an
	/// instance of this class.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElLocationPathNode : TElXPathNode
	{
		static public TElXPathNode CreateNode(string sQuery, TElXPath XPath)
		{
			sQuery = TElXPathNode.CutSpaceTail(TElXPathNode.CutSpaceHead(sQuery));
			TElXPathNode Result = null;
			if (__Global.ElLength(sQuery) == 0)
				return Result;
			// A leading '/' marks an absolute path; any other non-empty text goes to the relative
			// path parser.
			if (__Global.ElGetChar(sQuery, 1)=='/')
				Result = TElAbsoluteLocationPathNode.CreateNode(sQuery, XPath);
			else
				Result = TElRelativeLocationPathNode.CreateNode(sQuery, XPath);
			return Result;
		}

		/// <summary>
		/// Sets no node kind code, unlike the other node classes here.
		/// </summary>
		public TElLocationPathNode(TElXPath XPath) : base(XPath)
		{
		}
	}

	/// <summary>
	/// Absolute path: its steps, taken over from a relative path node, are applied starting at the
	/// topmost node of the document.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElAbsoluteLocationPathNode : TElXPathNode
	{
		static public TElXPathNode CreateNode(string sQuery, TElXPath XPath)
		{
			sQuery = TElXPathNode.CutSpaceHead(sQuery);
			TElXPathNode Result = null;
			// Rewrites the leading slash away: "//x" becomes "descendant-or-self::node()/x" and
			// "/a/b" becomes "a/b". The length check keeps the read of the second character inside
			// the string.
			if ((__Global.ElLength(sQuery) > 1) && (__Global.ElGetChar(sQuery, 2) == '/'))
				sQuery = @"descendant-or-self::node()" + __Global.ElCopy(sQuery, 2, __Global.ElLength(sQuery)-1);
			else
				sQuery = __Global.ElCopy(sQuery, 2, __Global.ElLength(sQuery)-1);
			
			// A lone "/" leaves nothing; "." makes a single self step, so "/" selects the top node
			// itself.
			if (sQuery == "")
				sQuery = ".";
			TElXPathNode RelativeLocationNode = TElRelativeLocationPathNode.CreateNode(sQuery, XPath);
			if (RelativeLocationNode != null)
			{
				Result = new TElAbsoluteLocationPathNode(XPath);
				int len = RelativeLocationNode.m_listChields.Count-1;
				for (int i = 0; i <= len; i++)
				{
					Result.m_listChields.Add(RelativeLocationNode.m_listChields[i]);
				}
				// The steps now belong to the new node; the list is cleared so the temporary
				// relative node no longer holds them when it is destroyed.
				RelativeLocationNode.m_listChields.Clear();
				TElXPathNode.DestroyNode(RelativeLocationNode);
			}
			return Result;
		}

		public TElAbsoluteLocationPathNode(TElXPath XPath) : base(XPath)
		{
			m_iNodeType = 5;
		}

		/// <summary>
		/// An empty context list yields null, which callers treat as failure. Otherwise the root is
		/// found from the first context node only, by following ParentNode until it is null, and
		/// the steps run in order from that one node.
		/// </summary>
		public System.Collections.ArrayList GetResList(System.Collections.ArrayList List)
		{
			System.Collections.ArrayList Result = null;
			if (List.Count == 0)
				return Result;
			System.Collections.ArrayList LocalList = new System.Collections.ArrayList();
			TElXMLDOMNode CurNode = (List[0] as TElXMLDOMNode);
			while (CurNode.ParentNode != null)
				CurNode = CurNode.ParentNode;
			LocalList.Add(CurNode);
			Result = null;
			System.Collections.ArrayList DestList = LocalList;
			int len = m_listChields.Count-1;
			for (int i = 0; i <= len; i++)
			{
				System.Collections.ArrayList SrcList = DestList;
				// Each step's output is the next step's input; a null from any step ends
				// evaluation with null.
				DestList = (m_listChields[i] as TElStepNode).GetResList(SrcList);
				if (DestList == null)
					return Result;
			}
			return DestList;
		}
	}


	/// <summary>
	/// Relative path: an ordered list of steps, at least one whenever CreateNode succeeds.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElRelativeLocationPathNode : TElXPathNode
	{
		/// <summary>
		/// Splits the text at each '/' outside quotes, parentheses and brackets and parses each
		/// piece as a step. An empty piece, as between the slashes of "a//b", becomes
		/// descendant-or-self::node(), so "a//b" gives three steps. Only the tail is trimmed here;
		/// each step trims its own text.
		/// </summary>
		static public TElXPathNode CreateNode(string sQuery, TElXPath XPath)
		{
			int nStringQuotePos = -1, nDblStringQuotePos = -1, nIndexCloseBraceCount = 0, nGroupCloseBraceCount = 0, nStartPos = 1;
			sQuery = TElXPathNode.CutSpaceTail(sQuery);
			// The node is made before scanning so that steps can be added as they are found; the
			// failure paths below release it.
			TElXPathNode Result = new TElRelativeLocationPathNode(XPath);
			int i;
			for (i = 1; i <= __Global.ElLength(sQuery); i++)
			{
				if (nStringQuotePos != -1)
				{
					if (__Global.ElGetChar(sQuery, i) == '\'')
						nStringQuotePos = -1;
					continue;
				}
				if (nDblStringQuotePos != -1)
				{
					if (__Global.ElGetChar(sQuery, i) == '"')
						nDblStringQuotePos = -1;
					continue;
				}
				char CurChar = __Global.ElGetChar(sQuery, i);
				if (CurChar == '\'')
				{
					nStringQuotePos = i;
					continue;
				}
				if (CurChar == '"')
				{
					nDblStringQuotePos = i;
					continue;
				}
				if (CurChar == '/')
				{
					// A trailing '/' has no step after it and rejects the path.
					if (i == __Global.ElLength(sQuery))
					{
						object TempObject;
						TempObject = Result;
						SBUtils.__Global.FreeAndNil(ref TempObject);
						Result = TempObject as TElXPathNode;
						return Result;
					}
					// A '/' inside a predicate or group does not split, so "a[b/c]/d" yields the
					// steps "a[b/c]" and "d".
					if ((nGroupCloseBraceCount == 0) && (nIndexCloseBraceCount == 0))
					{
						string StepQuery = __Global.ElCopy(sQuery, nStartPos, i-nStartPos);
						TElXPathNode StepNode = TElStepNode.CreateNode(StepQuery, XPath);						
						if (StepNode == null)
						{
							TElXPathNode.DestroyNode(Result);
							Result = null;
							return Result;
						}
						Result.m_listChields.Add(StepNode);
						nStartPos = i+1;
					}
					continue;
				}
				if (CurChar == '(')
				{
					nGroupCloseBraceCount++;
					continue;
				}
				if (CurChar == ')')
				{
					nGroupCloseBraceCount--;
					continue;
				}
				if (CurChar == '[')
				{
					nIndexCloseBraceCount++;
					continue;
				}
				if (CurChar == ']')
				{
					nIndexCloseBraceCount--;
				}
			}
			// After the loop i is one past the end, so this takes everything after the last split.
			// A trailing '/' was already rejected, so this is empty only when the whole text is,
			// and then the path fails.
			string LastStepQuery = __Global.ElCopy(sQuery, nStartPos, i-nStartPos);
			TElXPathNode LastStepNode;
			if (__Global.ElLength(LastStepQuery) > 0)
				LastStepNode = TElStepNode.CreateNode(LastStepQuery, XPath);
			else
				LastStepNode = null;
			if (LastStepNode == null)
			{
				TElXPathNode.DestroyNode(Result);
				Result = null;
				return Result;
			}
			Result.m_listChields.Add(LastStepNode);
			return Result;
		}

		public TElRelativeLocationPathNode(TElXPath XPath) : base(XPath)
		{
			m_iNodeType = 6;
		}

		/// <summary>
		/// Threads the context list through the steps in order, each step's result feeding the
		/// next; a null from any step gives null.
		/// </summary>
		public System.Collections.ArrayList GetResList(System.Collections.ArrayList List)
		{
			System.Collections.ArrayList Result = null;
			System.Collections.ArrayList DestList = List;
			int len = m_listChields.Count-1;
			for (int i = 0; i <= len; i++)
			{
				System.Collections.ArrayList SrcList = DestList;
				DestList = (m_listChields[i] as TElStepNode).GetResList(SrcList);
				if (DestList == null)
					return Result;
			}
			return DestList;
		}
	}

	/// <summary>
	/// One location step: an axis, a node test and at most one predicate child.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElStepNode : TElXPathNode
	{
		/// <summary>
		/// Axis code set by CreateNode: 1 ancestor, 2 ancestor-or-self, 3 attribute, 4 child, 5
		/// descendant, 6 descendant-or-self, 7 following, 8 following-sibling, 9 namespace, 10
		/// parent, 11 preceding, 12 preceding-sibling, 13 self.
		/// </summary>
		private short m_nAxis;
		/// <summary>
		/// Node test kind: 1 name test, 2 comment(), 3 text(), 4 processing-instruction(), 5
		/// node().
		/// </summary>
		private short m_nNodeTestType;
		/// <summary>
		/// Namespace prefix of a name test, empty for none; for processing-instruction with a
		/// literal argument it holds that literal instead.
		/// </summary>
		private string m_sNodeTestNamePrefix;
		/// <summary>
		/// Local name of a name test, or "*" for any name; empty for the other node test kinds.
		/// </summary>
		private string m_sNodeTestNameLocalName;

		public TElStepNode(TElXPath XPath) : base(XPath)
		{
			m_iNodeType = 7;
		}

		/// <summary>
		/// Parses one step in three stages: an optional axis, then the node test, then everything
		/// from the first '[' as a predicate.
		/// </summary>
		static public TElXPathNode CreateNode(string sQuery, TElXPath XPath)
		{
			sQuery = TElXPathNode.CutSpaceHead(sQuery);
			sQuery = TElXPathNode.CutSpaceTail(sQuery);
			TElXPathNode	Result;
			string String = sQuery;
			// Abbreviated steps map to full forms: "." is self::node(), ".." is parent::node(),
			// and the empty step produced by '//' is descendant-or-self::node().
			if (String == ".")
			{
				Result = new TElStepNode(XPath);
				(Result as TElStepNode).m_nAxis = 13;
				(Result as TElStepNode).m_nNodeTestType = 5;
				(Result as TElStepNode).m_sNodeTestNamePrefix = @"";
				(Result as TElStepNode).m_sNodeTestNameLocalName = @"";
				return Result;
			}
			else
			if (String == "..")
			{
				Result = new TElStepNode(XPath);
				(Result as TElStepNode).m_nAxis = 10;
				(Result as TElStepNode).m_nNodeTestType = 5;
				(Result as TElStepNode).m_sNodeTestNamePrefix = @"";
				(Result as TElStepNode).m_sNodeTestNameLocalName = @"";
				return Result;
			}
			else
			if (String == "")
			{
				Result = new TElStepNode(XPath);
				(Result as TElStepNode).m_nAxis = 6;
				(Result as TElStepNode).m_nNodeTestType = 5;
				(Result as TElStepNode).m_sNodeTestNamePrefix = @"";
				(Result as TElStepNode).m_sNodeTestNameLocalName = @"";
				return Result;
			}

			// Looks for "::" before any '[' so that a "::" inside a predicate is not read as this
			// step's axis. A single ':' is a prefix separator and ends the search with no axis.
			// For "child::p:a[1]" the axis is "child" and the rest is "p:a[1]".
			string AxisSpecifier = "";
			int len = __Global.ElLength(sQuery);
			for (int i = 1; i <= len; i++)
			{
				if (__Global.ElGetChar(sQuery, i) == ':')
				{
					if ((i < __Global.ElLength(sQuery)) && (__Global.ElGetChar(sQuery, i+1)==':'))
					{
						AxisSpecifier = TElXPathNode.CutSpaceTail(__Global.ElCopy(sQuery, 1, i-1));
						sQuery = TElXPathNode.CutSpaceHead(__Global.ElCopy(sQuery, i+2, __Global.ElLength(sQuery)-(i+1)));
					}
					break;
				}
				else
				if (__Global.ElGetChar(sQuery, i) == '[')
					break;
			}
			Result = new TElStepNode(XPath);
			if (__Global.ElLength(AxisSpecifier) > 0)
			{
				
				// An axis name not in this list rejects the step.
				if (AxisSpecifier == "ancestor")
					(Result as TElStepNode).m_nAxis = 1;
				else
				if (AxisSpecifier == "ancestor-or-self")
					(Result as TElStepNode).m_nAxis = 2;
				else
				if (AxisSpecifier == "attribute")
					(Result as TElStepNode).m_nAxis = 3;
				else
				if (AxisSpecifier == "child")
					(Result as TElStepNode).m_nAxis = 4;
				else
				if (AxisSpecifier == "descendant")
					(Result as TElStepNode).m_nAxis = 5;
				else
				if (AxisSpecifier == "descendant-or-self")
					(Result as TElStepNode).m_nAxis = 6;
				else
				if (AxisSpecifier == "following")
					(Result as TElStepNode).m_nAxis = 7;
				else
				if (AxisSpecifier == "following-sibling")
					(Result as TElStepNode).m_nAxis = 8;
				else
				if (AxisSpecifier == "namespace")
					(Result as TElStepNode).m_nAxis = 9;
				else
				if (AxisSpecifier == "parent")
					(Result as TElStepNode).m_nAxis = 10;
				else
				if (AxisSpecifier == "preceding")
					(Result as TElStepNode).m_nAxis = 11;
				else
				if (AxisSpecifier == "preceding-sibling")
					(Result as TElStepNode).m_nAxis = 12;
				else
				if (AxisSpecifier == "self")
					(Result as TElStepNode).m_nAxis = 13;
				else
				{
					object TempObject;
					TempObject = Result;
					SBUtils.__Global.FreeAndNil(ref TempObject);
					Result = TempObject as TElXPathNode;
					return Result;
				}
			}
			else
			if (__Global.ElGetChar(sQuery, 1) == '@')
			{
				(Result as TElStepNode).m_nAxis = 3;
				// '@' is short for attribute::, and the name after it is parsed as usual; with
				// neither '@' nor an axis the step uses the child axis.
				sQuery = TElXPathNode.CutSpaceHead(__Global.ElCopy(sQuery, 2, __Global.ElLength(sQuery)-1));
			}
			else
				(Result as TElStepNode).m_nAxis = 4;
			// Separates the node test from the predicate text at the first '['; with no '[' the
			// whole text is the node test and no predicate follows.
			string NodeTest = "";
			int len1 = __Global.ElLength(sQuery);
			for (int i1 = 1; i1 <= len1; i1++)
			{
				if (__Global.ElGetChar(sQuery, i1) == '[')
				{
					NodeTest = TElXPathNode.CutSpaceTail(__Global.ElCopy(sQuery, 1, i1-1));
					sQuery = __Global.ElCopy(sQuery, i1, __Global.ElLength(sQuery)-(i1-1));
					break;
				}
			}
			if (__Global.ElLength(NodeTest) == 0)
			{
				NodeTest = sQuery;
				sQuery = "";
			}
			if (NodeTest == "*")
			{
				(Result as TElStepNode).m_nNodeTestType = 1;
				(Result as TElStepNode).m_sNodeTestNamePrefix = "";
				(Result as TElStepNode).m_sNodeTestNameLocalName = "*";
			}
			else
			{
				string RestString = null;
				// The leading name goes into Name and the text after it into RestString, whose
				// shape decides the test: nothing left is a plain name, '(' a node type test, ':'
				// a prefixed name.
				string Name = TElXPathNode.GetNCName(NodeTest, ref RestString);
				RestString = TElXPathNode.CutSpaceHead(RestString);
				// An empty name, as when the step text begins with '[', rejects the step.
				if (__Global.ElLength(Name) == 0)
				{
					TElXPathNode.DestroyNode(Result);
					Result = null;
					return Result;
				}
				if (__Global.ElLength(RestString) == 0)
				{
					(Result as TElStepNode).m_nNodeTestType = 1;
					(Result as TElStepNode).m_sNodeTestNamePrefix = "";
					(Result as TElStepNode).m_sNodeTestNameLocalName = Name;
				}
				else
				if (__Global.ElGetChar(RestString, 1) == '(')
				{
					if (__Global.ElGetChar(RestString, __Global.ElLength(RestString)) == ')')
					{
						// Empty or all-space parentheses make a node type test, so "text ( )" and
						// "text()" are the same; any other name before them is rejected.
						if ((__Global.ElLength(RestString) == 2) || TElXPathNode.IsSpace(__Global.ElCopy(RestString, 2, __Global.ElLength(RestString)-2)))
						{
							if (Name == "comment")
							{
								(Result as TElStepNode).m_nNodeTestType = 2;
								(Result as TElStepNode).m_sNodeTestNamePrefix = "";
								(Result as TElStepNode).m_sNodeTestNameLocalName = "";
							}
							else
							if (Name == "text")
							{
								(Result as TElStepNode).m_nNodeTestType = 3;
								(Result as TElStepNode).m_sNodeTestNamePrefix = "";
								(Result as TElStepNode).m_sNodeTestNameLocalName = "";
							}
							else
							if (Name == "node")
							{
								(Result as TElStepNode).m_nNodeTestType = 5;
								(Result as TElStepNode).m_sNodeTestNamePrefix = "";
								(Result as TElStepNode).m_sNodeTestNameLocalName = "";
							}
							else
							if (Name == "processing-instruction")
							{
								(Result as TElStepNode).m_nNodeTestType = 4;
								(Result as TElStepNode).m_sNodeTestNamePrefix = "";
								(Result as TElStepNode).m_sNodeTestNameLocalName = "";
							}
							else
							{
								TElXPathNode.DestroyNode(Result);
								Result = null;
								return Result;
							}
						}
						else
						if (Name == "processing-instruction")
						{
							// Only processing-instruction takes an argument: after '(' is dropped,
							// the literal must be followed by exactly ")", and it is kept in the
							// prefix field.
							RestString = __Global.ElCopy(RestString, 2, __Global.ElLength(RestString)-1);
							string Literal = TElXPathNode.GetLiteral(RestString, ref RestString);
							if ((__Global.ElLength(Literal) > 0) && (RestString == ")"))
							{
								(Result as TElStepNode).m_nNodeTestType = 4;
								(Result as TElStepNode).m_sNodeTestNamePrefix = Literal;
								(Result as TElStepNode).m_sNodeTestNameLocalName = "";
							}
							else
							{
								TElXPathNode.DestroyNode(Result);
								Result = null;
								return Result;
							}
						}
						else
						{
							TElXPathNode.DestroyNode(Result);
							Result = null;
							return Result;
						}
					}
				}
				else
				if (__Global.ElGetChar(RestString, 1) == ':')
				{
					// For "svg:*" any local name in that prefix's namespace matches; "svg:rect"
					// needs both prefix namespace and local name to match.
					if (RestString == ":*")
					{
						(Result as TElStepNode).m_nNodeTestType = 1;
						(Result as TElStepNode).m_sNodeTestNamePrefix = Name;
						(Result as TElStepNode).m_sNodeTestNameLocalName = "*";
					}
					else
					{
						// Text after the local name, as in the call "p:f()", makes it no name test.
						string TmpStr = TElXPathNode.GetNCName(__Global.ElCopy(RestString, 2, __Global.ElLength(RestString)-1), ref RestString);
						if ((__Global.ElLength(TmpStr) > 0) && (__Global.ElLength(RestString) == 0))
						{
							(Result as TElStepNode).m_nNodeTestType = 1;
							(Result as TElStepNode).m_sNodeTestNamePrefix = Name;
							(Result as TElStepNode).m_sNodeTestNameLocalName = TmpStr;
						}
						else
						{
							TElXPathNode.DestroyNode(Result);
							Result = null;
							return Result;
						}
					}
				}
				else
				{
					TElXPathNode.DestroyNode(Result);
					Result = null;
					return Result;
				}
			}
			// The remaining text starts at '[' and is parsed as one predicate node, stored as the
			// only child.
			if (__Global.ElLength(sQuery) > 0)
			{
				TElXPathNode PredicateNode = TElPredicateNode.CreateNode(sQuery, XPath);
				if (PredicateNode == null)
				{
					TElXPathNode.DestroyNode(Result);
					Result = null;
					return Result;
				}
				Result.m_listChields.Add(PredicateNode);
			}
			return Result;
		}

		/// <summary>
		/// For each context node in turn, fills AxesList through the axis method chosen by m_nAxis,
		/// filters it by the node test, applies the predicate to what is left and appends the
		/// survivors. The predicate therefore sees the candidates of one context node at a time.
		/// </summary>
		public System.Collections.ArrayList GetResList(System.Collections.ArrayList List)
		{
			TElStepNode self = this;
			System.Collections.ArrayList Result = new System.Collections.ArrayList();
			System.Collections.ArrayList AxesList = new System.Collections.ArrayList();
			try
			{
				int len = List.Count-1;
				for (int i = 0; i <= len; i++)
				{
					switch (m_nAxis)
					{
						case 1:
							self.axis_ancestor(List[i] as TElXMLDOMNode, AxesList);
							break;
						case 2:
							self.axis_ancestor_or_self(List[i] as TElXMLDOMNode, AxesList);
							break;
						case 3:
							self.axis_attribute(List[i] as TElXMLDOMNode, AxesList);
							break;
						case 4:
							self.axis_child(List[i] as TElXMLDOMNode, AxesList);
							break;
						case 5:
							self.axis_descendant(List[i] as TElXMLDOMNode, AxesList);
							break;
						case 6:
							self.axis_descendant_or_self(List[i] as TElXMLDOMNode, AxesList);
							break;
						case 7:
							self.axis_following(List[i] as TElXMLDOMNode, AxesList);
							break;
						case 8:
							self.axis_following_sibling(List[i] as TElXMLDOMNode, AxesList);
							break;
						case 9:
							self.axis_namespace(List[i] as TElXMLDOMNode, AxesList);
							break;
						case 10:
							self.axis_parent(List[i] as TElXMLDOMNode, AxesList);
							break;
						case 11:
							self.axis_preceding(List[i] as TElXMLDOMNode, AxesList);
							break;
						case 12:
							self.axis_preceding_sibling(List[i] as TElXMLDOMNode, AxesList);
							break;
						case 13:
							self.axis_self(List[i] as TElXMLDOMNode, AxesList);
							break;
						default:
							// An axis code outside 1 to 13 ends with the nodes gathered so far;
							// the finally block still frees AxesList.
							return Result;
					}
					switch (m_nNodeTestType)
					{
						case 1:
							// A name test other than the bare "*" compares namespaces. The prefix
							// is resolved through FindNamespace, and an unprefixed name is
							// compared against FindNamespace("").
							if ((__Global.ElLength(m_sNodeTestNamePrefix) != 0) || (m_sNodeTestNameLocalName != "*"))
							{
								if (__Global.ElLength(m_sNodeTestNamePrefix) != 0)
								{
									if (m_sNodeTestNameLocalName == "*")
									{
										for (int i1 = 0; i1 < AxesList.Count; )
										{
											// On removal i1 stays put, because the next node
											// shifts down into its place.
											if ((AxesList[i1] as TElXMLDOMNode).NamespaceURI != m_XPath.FindNamespace(m_sNodeTestNamePrefix))
												AxesList.RemoveAt(i1);
											else
												i1++;
										}
										// prefix:* is also narrowed with ProcessType and node type
										// 1, the element type.
										self.ProcessType(1, AxesList);
									}
									else
									{
										for (int i1 = 0; i1 < AxesList.Count; )
										{
											if (((AxesList[i1] as TElXMLDOMNode).NamespaceURI != m_XPath.FindNamespace(m_sNodeTestNamePrefix)) || ((AxesList[i1] as TElXMLDOMNode).LocalName != m_sNodeTestNameLocalName))
												AxesList.RemoveAt(i1);
											else
												i1++;
										}
									}
								}
								else
								{
									for (int i1 = 0; i1 < AxesList.Count; )
									{
										if (((AxesList[i1] as TElXMLDOMNode).NamespaceURI != m_XPath.FindNamespace(@"")) || ((AxesList[i1] as TElXMLDOMNode).LocalName != m_sNodeTestNameLocalName))
											AxesList.RemoveAt(i1);
										else
											i1++;
									}
								}
							}
							else
							if (m_sNodeTestNameLocalName == "*")
							{
								// A bare "*" on the attribute or namespace axis keeps every node
								// the axis gave; on the other axes it is narrowed to node type 1.
								if ((m_nAxis != 3) && (m_nAxis != 9))
									self.ProcessType(1, AxesList);
							}
							break;
						case 2:
							// comment() narrows by node type 8.
							self.ProcessType(8, AxesList);
							break;
						case 3:
							// CDATA sections (4) and entity references (5) are text too. Pieces
							// next to each other make one text node, found at its first piece;
							// the self axis finds it at any piece.
							for (int i1 = 0; i1 < AxesList.Count; )
							{
								// With children [text "a", CDATA "b", element, text "c"], the
								// child axis keeps "a" and "c"; "b" is dropped because its
								// previous sibling is text.
								TElXMLDOMNode Prev = (AxesList[i1] as TElXMLDOMNode).PreviousSibling;
								if (((AxesList[i1] as TElXMLDOMNode).NodeType < 3) || ((AxesList[i1] as TElXMLDOMNode).NodeType > 5) || ((m_nAxis != 13) && (Prev != null) && (Prev.NodeType >= 3) && (Prev.NodeType <= 5)))
									AxesList.RemoveAt(i1);
								else
									i1++;
							}
							break;
						// node() keeps every node the axis gave.
						case 5:
							break;
						case 4:
							// processing-instruction() narrows by node type 7.
							self.ProcessType(7, AxesList);
							break;
					}
					if (AxesList.Count > 0)
					{
						if (m_listChields.Count > 0)
						{
							// This context node's candidates go to the predicate, and AxesList is
							// then cleared so they do not carry over into the next context node's
							// list.
							System.Collections.ArrayList PredicateList = (m_listChields[0] as TElPredicateNode).GetResList(AxesList);
							AxesList.Clear();
							if (PredicateList == null)
							{
								object TempObject;
								TempObject = Result;
								SBUtils.__Global.FreeAndNil(ref TempObject);
								Result = TempObject as System.Collections.ArrayList;
								return Result;
							}
							int len1 = PredicateList.Count-1;
							for (int j = 0; j <= len1; j++)
							{
								Result.Add(PredicateList[j]);
							}
						}
						else
						{
							// Without a predicate the candidates are copied, and AxesList is
							// emptied for the same reason.
							int len2 = AxesList.Count-1;
							for (int j = 0; j <= len2; j++)
							{
								Result.Add(AxesList[j]);
							}
							AxesList.Clear();
						}
					}
				}
			}
			finally
			{
				// AxesList is released even when a return or an exception leaves the loop early.
				object TempObject;
				TempObject = AxesList;
				SBUtils.__Global.FreeAndNil(ref TempObject);
				AxesList = TempObject as System.Collections.ArrayList;
			}
			// A node reached from several context nodes is kept once, and the set is put in
			// document order (reverse axes give their nodes nearest first).
			if ((List.Count > 1) || (m_nAxis == 1) || (m_nAxis == 2) || (m_nAxis == 11) || (m_nAxis == 12))
				Result.Sort(new TNodesSortFunc());
			// Walks backward so that each RemoveAt shifts only entries already checked. Two
			// sibling context nodes on the parent axis give [p, p], which becomes [p].
			for (int j = Result.Count - 1; j > 0; j--)
				if (Result[j] == Result[j - 1])
					Result.RemoveAt(j);
			return Result;
		}

	}
}
