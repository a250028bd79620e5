/*
 * Defines the XML error classes, a URI matcher for versioned identifiers, and the XPath entry
 * point with its value types and variable map. The URI matcher accepts a default, latest or listed
 * version, or, when built from a base URI and an anchor, a URI that ends with the anchor and whose
 * remaining prefix matches the base. ProcessQuery stores the namespace and variable maps on the
 * TElXPath, turns tabs and line breaks outside quoted literals into spaces, and builds a node tree
 * with TElUnionExprNode.CreateNode, passing in the TElXPath itself. It then evaluates the tree
 * from the context node, releases it, and appends the resulting nodes to the caller's set.
 * Variables live in two parallel lists that TElXMLVarMap keeps aligned by index.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace SBXMLDefs 
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class EElXMLEncodingError: SBXMLDefs.EElXMLError
	{
		public EElXMLEncodingError (string Message): base (Message)
		{
		}
		public EElXMLEncodingError (string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, Fake)
		{
		}
		public EElXMLEncodingError (string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class EElXMLDecryptionError: SBXMLDefs.EElXMLError
	{
		public EElXMLDecryptionError (string Message): base (Message)
		{
		}
		public EElXMLDecryptionError (string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, Fake)
		{
		}
		public EElXMLDecryptionError (string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class EElXMLEncryptionError: SBXMLDefs.EElXMLError
	{
		public EElXMLEncryptionError (string Message): base (Message)
		{
		}
		public EElXMLEncryptionError (string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, Fake)
		{
		}
		public EElXMLEncryptionError (string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class EElXMLEncryptedDataStructureError: SBXMLDefs.EElXMLError
	{
		public EElXMLEncryptedDataStructureError (string Message): base (Message)
		{
		}
		public EElXMLEncryptedDataStructureError (string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, Fake)
		{
		}
		public EElXMLEncryptedDataStructureError (string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class EElXMLSecurityError: SBXMLDefs.EElXMLError
	{
		public EElXMLSecurityError (string Message): base (Message)
		{
		}
		public EElXMLSecurityError (string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, Fake)
		{
		}
		public EElXMLSecurityError (string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	/// <summary>
	/// Derives from EElXMLSecurityError rather than EElXMLError, so a handler for security errors
	/// also catches AdES errors.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class EElXMLAdESError: SBXMLDefs.EElXMLSecurityError
	{
		public EElXMLAdESError (string Message): base (Message)
		{
		}
		public EElXMLAdESError (string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, Fake)
		{
		}
		public EElXMLAdESError (string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class EElXMLPathError: SBXMLDefs.EElXMLError
	{
		public EElXMLPathError (string Message): base (Message)
		{
		}
		public EElXMLPathError (string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, Fake)
		{
		}
		public EElXMLPathError (string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	/// <summary>
	/// Like the AdES error, this derives from EElXMLSecurityError, so a handler for security errors
	/// also catches transform errors.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class EElXMLTransformError: SBXMLDefs.EElXMLSecurityError
	{
		public EElXMLTransformError (string Message): base (Message)
		{
		}
		public EElXMLTransformError (string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, Fake)
		{
		}
		public EElXMLTransformError (string Message, int Code, bool InsertCodeToErrorMessage, [System.Runtime.InteropServices.DefaultParameterValue(0)] int Fake)
			: base (Message, Code, InsertCodeToErrorMessage, Fake)
		{
		}
	}

	/// <summary>
	/// Holds one family of version URIs. A root instance has a default, a latest and a list of
	/// accepted versions. An anchored instance takes its base's values with the anchor appended,
	/// and IsEqual checks the anchor before asking the base.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class TElVersionURI
	{
		string FDefaultVersion;
		string FLatestVersion;
		string[] FVersions;
		TElVersionURI FBaseURI;
		string FAnchor;

		/// <summary>
		/// The versions array is stored as given, not copied, so later changes the caller makes to
		/// it are seen by IsEqual.
		/// </summary>
		public TElVersionURI (string ADefaultVersion, string ALatestVersion, string[] AVersions)
		{
			FDefaultVersion = ADefaultVersion;
			FLatestVersion = ALatestVersion;
			FVersions = AVersions;
		}

		/// <summary>
		/// Anchored form, where the base's default must be non-empty because its last character is
		/// read. With base default "u#", latest "v" and anchor "#k", the default becomes "u#k",
		/// since a trailing '#' on the base is dropped. The latest becomes "v#k", with no
		/// stripping.
		/// </summary>
		public TElVersionURI (TElVersionURI ABaseURI, string AAnchor)
		{
			FBaseURI = ABaseURI;
			FAnchor = AAnchor;
			FLatestVersion = FBaseURI.LatestVersion + FAnchor;
			if (FBaseURI.DefaultVersion[FBaseURI.DefaultVersion.Length - 1] == '#')
				FDefaultVersion = FBaseURI.DefaultVersion.Substring(0, FBaseURI.DefaultVersion.Length - 1) + FAnchor;
			else
				FDefaultVersion = FBaseURI.DefaultVersion + FAnchor;
			// The version list is copied from the base without the anchor; IsEqual strips the
			// anchor before comparing against it.
			FVersions = new string[0];
			SBUtils.__Global.SetLength(ref FVersions, FBaseURI.FVersions == null ? 0 : FBaseURI.FVersions.Length);
			{
				// The repeated stop/while pattern visits indices 0 through stop inclusive: stop is
				// bumped by one so the check after each increment ends the loop. With no entries,
				// stop is -1 and the body never runs.
				int stop = FVersions == null ? -1 : FVersions.Length - 1;
				int i = 0;
				if (i <= stop)
				{
					stop ++;
					while (true)
					{
						FVersions[i] = FBaseURI.FVersions[i];
						i = i + 1;
						if (i == stop)
							break;
					}
				}
			}
		}

		/// <summary>
		/// Returns true at once on an exact match with the default. An anchored instance needs the
		/// URI to end with the anchor and the remaining prefix to match the base, checked
		/// recursively through any chain of anchors. A root instance accepts the latest version or
		/// any listed version.
		/// </summary>
		public bool IsEqual (string URI)
		{
			bool result;
			int indx;
			int stop;
			int i;
			if (URI == FDefaultVersion)
			{
				result = true;
				return result;
			}
			if (FBaseURI != null)
			{
				result = true;
				// indx is where the anchor would begin. For anchor "#k" and URI "v3#k", indx = 4 -
				// 2 = 2, so characters 2 and 3 are compared, then the base checks "v3". A URI no
				// longer than the anchor would leave an empty prefix, so it fails.
				indx = (URI == null ? 0 : URI.Length) - (FAnchor == null ? 0 : FAnchor.Length);
				if (indx <= 0)
				{
					result = false;
					return result;
				}
				stop = (FAnchor == null ? 0 : FAnchor.Length) - 1;
				i = 0;
				if (i <= stop)
				{
					stop ++;
					while (true)
					{
						if (URI[i + indx] != FAnchor[i])
						{
							result = false;
							break;
						}
						i = i + 1;
						if (i == stop)
							break;
					}
				}
				if (result)
					result = FBaseURI.IsEqual (URI.Substring(0, indx));
			}
			else
			{
				result = URI == FLatestVersion;
				if (!result)
				{
					indx = URI == null ? 0 : URI.Length;
					// On this path the URI must be non-empty, since its last character is read.
					// One trailing '#' is dropped before the list compare, so "v2#" matches a
					// listed "v2". The latest-version compare above used the URI unchanged.
					if (URI[indx - 1] == '#')
						SBUtils.__Global.SetLength(ref URI, indx - 1);
					stop = (FVersions == null ? 0 : FVersions.Length) - 1;
					i = 0;
					if (i <= stop)
					{
						stop ++;
						while (true)
						{
							if (URI == FVersions[i])
							{
								result = true;
								break;
							}
							i = i + 1;
							if (i == stop)
								break;
						}
					}
				}
			}
			return result;
		}

		public string DefaultVersion
		{
			get { return FDefaultVersion; }
			// Only the default changes; anchored instances built earlier keep the default they
			// derived at construction.
			set { FDefaultVersion = value; }
		}

		public string LatestVersion
		{
			get { return FLatestVersion; }
		}
	}
}

namespace SBXMLPath
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class __Global
	{
		/// <summary>
		/// Code groups for expression node kinds, axes, node tests and operators. Each group is
		/// numbered from 1, so a value means something only together with its group.
		/// </summary>
		public const short pntUnknown = (short)1;
		public const short pntUnionExpr = (short)2;
		public const short pntPathExpr = (short)3;
		public const short pntFilterExpr = (short)4;
		public const short pntAbsoluteLocationPath = (short)5;
		public const short pntRelativeLocationPath = (short)6;
		public const short pntStep = (short)7;
		public const short pntPredicate = (short)8;
		public const short pntOrExpr = (short)9;
		public const short pntAndExpr = (short)10;
		public const short pntEqualityExpr = (short)11;
		public const short pntRelationalExpr = (short)12;
		public const short pntAdditiveExpr = (short)13;
		public const short pntMultiplicativeExpr = (short)14;
		public const short pntUnaryExpr = (short)15;
		public const short pntPrimaryExpr = (short)16;
		public const short pntVariableReference = (short)17;
		public const short pntLiteral = (short)18;
		public const short pntNumber = (short)19;
		public const short pntFunctionCall = (short)20;
		public const short atAncestor = (short)1;
		public const short atAncestor_or_self = (short)2;
		public const short atAttribute = (short)3;
		public const short atChild = (short)4;
		public const short atDescendant = (short)5;
		public const short atDescendant_or_self = (short)6;
		public const short atFollowing = (short)7;
		public const short atFollowing_sibling = (short)8;
		public const short atNamespace = (short)9;
		public const short atParent = (short)10;
		public const short atPreceding = (short)11;
		public const short atPreceding_sibling = (short)12;
		public const short atSelf = (short)13;
		public const short ntNameTest = (short)1;
		public const short ntNodeTypeComent = (short)2;
		public const short ntNodeTypeText = (short)3;
		public const short ntNodeTypeProcessingInstruction = (short)4;
		public const short ntNodeTypeNode = (short)5;
		public const short eetEqual = (short)1;
		public const short eetUnequal = (short)2;
		public const short retLess = (short)1;
		public const short retAdvance = (short)2;
		public const short retLessOrEqual = (short)3;
		public const short retAdvanceOrEqual = (short)4;
		public const short aetAdd = (short)1;
		public const short retSub = (short)2;
		public const short metMul = (short)1;
		public const short metDiv = (short)2;
		public const short metMod = (short)3;
		internal const string sIncorrectValue = "Incorrect value";
		internal const string sInvalidNodeType = "Invalid node type";

		/// <summary>
		/// Gives a 1-based position, or 0 when the substring is absent: ElPos("E", "1E+20") is 2.
		/// Str must not be null.
		/// </summary>
		internal static int ElPos (string SubStr, string Str)
		{
			return Str.IndexOf(SubStr) + 1;
		}

		internal static int ElLength (string Str)
		{
			return Str == null? 0 : Str.Length;
		}

		/// <summary>
		/// iStart is 1-based, and a length running past the end is cut at the end. For
		/// ElCopy("3.25", 3, 5), 4 &lt; 2 + 5, so Substring(2, 2) gives "25".
		/// </summary>
		internal static string ElCopy (string Str, int iStart, int iLength)
		{
			return Str.Length >= (iStart - 1) + iLength? Str.Substring(iStart - 1, iLength) : Str.Substring(iStart - 1, Str.Length -(iStart - 1));
		}

		internal static char ElGetChar (string Str, int iPos)
		{
			return Str[iPos - 1];
		}

		/// <summary>
		/// Strings are immutable, so a new string with the 1-based position replaced is assigned
		/// back through the ref parameter.
		/// </summary>
		internal static void ElSetChar (ref string Str, int iPos, char Value)
		{
			Str = Str.Remove(iPos - 1, 1).Insert(iPos - 1, new string(Value, 1));
		}
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class Unit: SBXMLPath.__Global
	{
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class TElXPath
	{
		/// <summary>
		/// m_NSList and m_VarMap are overwritten by every ProcessQuery call and stay set until the
		/// next one.
		/// </summary>
		protected internal SBXMLCore.TElXMLNamespaceMap m_NSList;
		protected internal TElXMLVarMap m_VarMap;
		protected internal TSBXPathCustomFunctionEvent FOnCustomFunction;

		/// <summary>
		/// The scan uses 1-based positions. Apos1 and Apos2 hold the position of an open single or
		/// double quote, or -1 when none is open. A quote of the other kind inside a literal does
		/// not close it. Only outside literals do tab, CR and LF become spaces, so "a\t'x\ty'"
		/// becomes "a 'x\ty'". The change lands on the local copy only, not on the caller's string.
		/// </summary>
		protected internal TElXPathNode SyntacticAnalyser (string XPathQuery)
		{
			TElXPathNode result = null;
			int Apos1 = -1;
			int Apos2 = -1;
			int stop = __Global.ElLength(XPathQuery);
			int i = 1;
			if (i <= stop)
			{
				stop ++;
				while (true)
				{
					if (Apos1 != -1)
					{
						if (__Global.ElGetChar(XPathQuery, i) == '\'')
							Apos1 = -1;
					}
					else
					{
						if (Apos2 != -1)
						{
							if (__Global.ElGetChar(XPathQuery, i) == '"')
								Apos2 = -1;
						}
						else
						{
							if (__Global.ElGetChar(XPathQuery, i) == '\'')
								Apos1 = i;
							else
							{
								if (__Global.ElGetChar(XPathQuery, i) == '"')
									Apos2 = i;
								else
								{
									if ((__Global.ElGetChar(XPathQuery, i) == '\t') ||(__Global.ElGetChar(XPathQuery, i) == '\r') ||(__Global.ElGetChar(XPathQuery, i) == '\n'))
										__Global.ElSetChar(ref XPathQuery, i, ' ');
								}
							}
						}
					}
					i = i + 1;
					if (i == stop)
						break;
				}
			}
			// Any exception while building the tree is swallowed and null is returned, which
			// ProcessQuery treats as a query with no result.
			try
			{
				result = TElUnionExprNode.CreateNode(XPathQuery, this);
			}
			catch
			{
			}
			return result;
		}

		/// <summary>
		/// Evaluation starts from a one-element list holding the context node. That list is dropped
		/// in the finally block even when GetResultList throws, and such exceptions are not caught
		/// here.
		/// </summary>
		protected internal ArrayList LexicalAnalyser (TElXPathNode XPathTree, SBXMLCore.TElXMLDOMNode ContextNode)
		{
			ArrayList result;
			ArrayList NodeList;
			NodeList = new ArrayList();
			try
			{
				NodeList.Add(ContextNode);
				result = XPathTree.GetResultList(NodeList);
			}
			finally
			{	object __tmp_object_2 = NodeList; SBUtils.__Global.FreeAndNil(ref __tmp_object_2); NodeList = __tmp_object_2 as System.Collections.ArrayList; }
			return result;
		}

		/// <summary>
		/// Gives an empty string when no namespace map was supplied; otherwise gives the map's
		/// answer for the prefix.
		/// </summary>
		protected internal string FindNamespace (string sNodeTestNamePrefix)
		{
			string result;
			result = "";
			if (m_NSList != null)
				result = m_NSList.FindNamespace(sNodeTestNamePrefix);
			return result;
		}

		/// <summary>
		/// Gives null both when no variable map is set and when the name is unknown, because
		/// GetValue also gives null for a missing name.
		/// </summary>
		protected internal object GetVariableValue (string VarName)
		{
			object result;
			result = null;
			if (m_VarMap != null)
				result = m_VarMap.GetValue(VarName);
			return result;
		}

		/// <summary>
		/// The maps must be stored before parsing, because the tree is given this instance and may
		/// read them. A query that fails to parse adds nothing and raises nothing, while errors
		/// during evaluation propagate to the caller.
		/// </summary>
		public void ProcessQuery (string XPathQuery, SBXMLCore.TElXMLNodeSet List, SBXMLCore.TElXMLDOMNode Node, SBXMLCore.TElXMLNamespaceMap NSList, [System.Runtime.InteropServices.DefaultParameterValue(null)] TElXMLVarMap VarMap)
		{
			TElXPath __self = this;
			ArrayList NodeList;
			TElXPathNode XPathTree;
			__self.m_NSList = NSList;
			__self.m_VarMap = VarMap;
			NodeList = null;
			XPathTree = __self.SyntacticAnalyser(XPathQuery);
			if (XPathTree != null)
				NodeList = __self.LexicalAnalyser(XPathTree, Node);
			// The tree is released right after evaluation, and it is passed here even when parsing
			// gave null.
			TElXPathNode.DestroyNode(XPathTree);
			if (NodeList != null)
			{
				int stop = NodeList.Count - 1;
				int i = 0;
				if (i <= stop)
				{
					stop ++;
					while (true)
					{
						// Results are appended in evaluation order after whatever List already
						// holds. An entry that is not a TElXMLDOMNode arrives as null through the
						// 'as' cast.
						List.Add(NodeList[i] as SBXMLCore.TElXMLDOMNode);
						i = i + 1;
						if (i == stop)
							break;
					}
				}
			}
		}

		public TElXPath ()
		{
		}

		public event TSBXPathCustomFunctionEvent OnCustomFunction {
			// Handlers are combined into one multicast delegate, and removing the last one leaves
			// the field null.
			add { FOnCustomFunction = Delegate.Combine(FOnCustomFunction, value) as TSBXPathCustomFunctionEvent; }
			remove { FOnCustomFunction = Delegate.Remove(FOnCustomFunction, value) as TSBXPathCustomFunctionEvent; }
		}
	}

	/// <summary>
	/// Stores a number as decimal digit strings: the integer part (or the word "Infinity") and the
	/// fraction, plus a sign flag and a NaN flag. A new instance counts as NaN until SetReal or the
	/// variable map sets it.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class TElNumber
	{
		internal string m_sInt;
		internal string m_sFraction;
		internal bool m_bIsNaN;
		internal bool m_bIsNegatif;

		public TElNumber ()
		{
			m_bIsNaN = true;
			m_bIsNegatif = false;
		}

		public bool IsNaN ()
		{
			return m_bIsNaN;
		}

		/// <summary>
		/// SetReal never writes trailing fraction zeros, because G formatting omits them, so
		/// SetReal(3.0) gives an empty fraction and counts as an integer.
		/// </summary>
		public bool IsInteger ()
		{
			return __Global.ElLength(m_sFraction) == 0;
		}

		public int GetInteger ()
		{
			// The fraction is ignored, so for -12.7 the result is -12; beyond the int range (or
			// an infinity) the nearest int bound is given.
			return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Math.Truncate(GetReal())));
		}

		public double GetReal ()
		{
			double result;
			if (m_sInt == "Infinity")
				return m_bIsNegatif ? double.NegativeInfinity : double.PositiveInfinity;
			// Both parts are read as one decimal double: int "12" and fraction "05" give 12.05;
			// empty parts count as 0, and digits beyond the double range give Infinity.
			if (!double.TryParse("0" + m_sInt + "." + m_sFraction, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result))
				result = double.PositiveInfinity;
			if (m_bIsNegatif)
				result = - result;
			return result;
		}

		public void SetReal (double Value)
		{
			long Pt;
			int Exp;
			m_bIsNaN = double.IsNaN(Value);
			// Negative zero is not below 0.0, so it is stored without the sign. For NaN the loop
			// below is skipped, leaving both parts empty.
			m_bIsNegatif = Value < 0.0;
			if (m_bIsNegatif)
				Value = - Value;
			// The fewest digits (G1 to G17) that read back as the same double, as XPath's string()
			// asks, with an exponent written out: "1E+20" gives "1" and 20 zeros, "1E-07" gives
			// "0.0000001". For -3.25 the sign is set, the integer part is "3" and the fraction
			// is "25". A value with no separator gets an empty fraction and counts as an integer.
			// An infinity keeps the word "Infinity" as its integer part; NaN sets the flag.
			m_sInt = double.IsInfinity(Value) ? "Infinity" : "";
			for (Pt = 1; (m_sInt == "" || double.Parse(m_sInt, System.Globalization.CultureInfo.InvariantCulture) != Value) && !m_bIsNaN && (Pt <= 17); Pt++)
				m_sInt = Value.ToString("G" + Pt, System.Globalization.CultureInfo.InvariantCulture);
			Pt = __Global.ElPos("E", m_sInt);
			if (Pt != 0)
			{
				// Exp is the number of digits that go before the point: the exponent plus one,
				// since the mantissa has one digit before its separator. For "1.5E+20", Exp = 21
				// and the digits "15" get 19 zeros appended. For "1.5E-07", Exp = -6, giving "0."
				// plus six zeros plus "15".
				Exp = int.Parse(m_sInt.Substring((int)Pt)) + 1;
				m_sInt = m_sInt.Substring(0, (int)Pt - 1).Replace(".", "");
				m_sInt = Exp <= 0 ? "0." + new string('0', - Exp) + m_sInt : Exp >= m_sInt.Length ? m_sInt + new string('0', Exp - m_sInt.Length) : m_sInt.Insert(Exp, ".");
			}
			Pt = __Global.ElPos(".", m_sInt);
			if (Pt == 0)
				Pt = __Global.ElPos(",", m_sInt);
			if (Pt != 0)
			{
				// For "3.25", Pt is 2, so the fraction is ElCopy(s, 3, 2) = "25" and the integer
				// part is ElCopy(s, 1, 1) = "3".
				m_sFraction = __Global.ElCopy(m_sInt, (int)(Pt + 1), (int)(__Global.ElLength(m_sInt) - Pt));
				m_sInt = __Global.ElCopy(m_sInt, 1, (int)(Pt - 1));
			}
			else
				m_sFraction = "";
		}
	}

	/// <summary>
	/// The NaN flag means the value was never set. TElXMLVarMap.AddBoolean fills the value and
	/// clears the flag.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class TElBoolean
	{
		internal bool m_bValue;
		internal bool m_bIsNaN;

		public TElBoolean ()
		{
			m_bIsNaN = true;
			m_bValue = false;
		}

		public bool IsNaN ()
		{
			return m_bIsNaN;
		}

		public bool GetValue ()
		{
			return m_bValue;
		}
	}

	/// <summary>
	/// The NaN flag means the value was never set. TElXMLVarMap.AddString fills the value and
	/// clears the flag.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class TElString
	{
		internal string m_sValue;
		internal bool m_bIsNaN;

		public TElString ()
		{
			m_bIsNaN = true;
			m_sValue = "";
		}

		public bool IsNaN ()
		{
			return m_bIsNaN;
		}

		public string GetValue ()
		{
			return m_sValue;
		}
	}

	/// <summary>
	/// Names and values sit at the same index in two lists. Add replaces the value of an existing
	/// name, so names stay unique. Lookups scan linearly with ordinal, case-sensitive string
	/// equality.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), ComVisible(true)]
	public class TElXMLVarMap
	{
		protected internal ArrayList FNames;
		protected internal ArrayList FValues;

		public TElXMLVarMap ()
		{
			FNames = new ArrayList();
			FValues = new ArrayList();
		}

		/// <summary>
		/// The value must be a node set, TElBoolean, TElNumber or TElString, or EElXMLPathError is
		/// thrown before anything changes. A known name has its value replaced in place and keeps
		/// its position; a new name is appended to both lists.
		/// </summary>
		public void Add (string VarName, object Value)
		{
			int stop;
			int i;
			if (
				(Value == null) ||
				(!((Value is SBXMLCore.TElXMLNodeSet) ||(Value is TElBoolean) || (Value is TElNumber) ||(Value is TElString)))
			)
				throw new SBXMLDefs.EElXMLPathError (__Global.sIncorrectValue);
			stop = FNames.Count - 1;
			i = 0;
			if (i <= stop)
			{
				stop ++;
				while (true)
				{
					if (FNames[i] as string == VarName)
					{
						FValues[i] = Value;
						return;
					}
					i = i + 1;
					if (i == stop)
						break;
				}
			}
			FNames.Add(VarName);
			FValues.Add(Value);
		}

		public void AddNodeList (string VarName, SBXMLCore.TElXMLNodeSet Value)
		{
			Add(VarName, Value);
		}

		public void AddBoolean (string VarName, bool Value)
		{
			TElBoolean bVal;
			bVal = new TElBoolean();
			bVal.m_bValue = Value;
			bVal.m_bIsNaN = false;
			Add(VarName, bVal);
		}

		public void AddNumber (string VarName, double Value)
		{
			TElNumber nVal;
			nVal = new TElNumber();
			// The double is turned into digit strings before storing; the flag is cleared
			// afterwards, so the stored number never reads as unset.
			nVal.SetReal(Value);
			nVal.m_bIsNaN = false;
			Add(VarName, nVal);
		}

		public void AddString (string VarName, string Value)
		{
			TElString sVal;
			sVal = new TElString();
			sVal.m_sValue = Value;
			sVal.m_bIsNaN = false;
			Add(VarName, sVal);
		}

		public void Clear ()
		{
			FValues.Clear();
			FNames.Clear();
		}

		/// <summary>
		/// Removes the first matching entry from both lists at the same index, keeping them
		/// aligned. An unknown name changes nothing.
		/// </summary>
		public void Delete (string VarName)
		{
			int stop;
			int i;
			stop = FNames.Count - 1;
			i = 0;
			if (i <= stop)
			{
				stop ++;
				while (true)
				{
					if (FNames[i] as string == VarName)
					{
						FValues.RemoveAt(i);
						FNames.RemoveAt(i);
						break;
					}
					i = i + 1;
					if (i == stop)
						break;
				}
			}
		}

		/// <summary>
		/// Gives null for an unknown name, which callers cannot tell apart from a name that has no
		/// value.
		/// </summary>
		public object GetValue (string VarName)
		{
			object result;
			int stop;
			int i;
			result = null;
			stop = FNames.Count - 1;
			i = 0;
			if (i <= stop)
			{
				stop ++;
				while (true)
				{
					if (FNames[i] as string == VarName)
					{
						result = FValues[i];
						break;
					}
					i = i + 1;
					if (i == stop)
						break;
				}
			}
			return result;
		}
	}
}
