namespace SBXMLPath
{
	/// <summary>Kinds of XPath syntax nodes; the values are the pnt* codes.</summary>
	public enum TNodeType : short
	{
		/// <summary>
		/// The codes start at 1, so a zero TNodeType matches no member. 7 and 16 have no member. Do
		/// not renumber, because the values are fixed codes.
		/// </summary>
		ntNone = 1,
		ntUnionExprNode = 2,
		ntPathExprNode = 3,
		ntFilterExprNode = 4,
		ntAbsoluteLocationPathNode = 5,
		ntRelativeLocationPathNode = 6,
		ntPredicateNode = 8,
		ntOrExprNode = 9,
		ntAndExprNode = 10,
		ntEqualityExprNode = 11,
		ntRelationalExprNode = 12,
		ntAdditiveExprNode = 13,
		ntMultiplicativeExprNode = 14,
		ntUnaryExprNode = 15,
		ntVariableReferenceNode = 17,
		ntLiteralNode = 18,
		ntNumberNode = 19,
		ntFunctionCallNode = 20
	}

	/// <summary>Kind of an evaluated value, as the rtype codes of the expression nodes.</summary>
	public enum TResultType
	{
		rtNodeset = 0,
		rtBoolean = 1,
		rtNumber = 2,
		rtString = 3
	}

	/// <summary>Operators kept between the operands in an expression node's child list.</summary>
	public enum EExprOperator : short
	{
		/// <summary>
		/// The members count up from 1, so eoSmallerEq is 9.
		/// </summary>
		eoPlus = 1,
		eoMinus,
		eoMultiple,
		eoDiv,
		eoMod,
		eoBigger,
		eoBiggerEq,
		eoSmaller,
		eoSmallerEq
	}

	public partial class TElXPathNode
	{
		/// <summary>
		/// These are cast from the enums so the constants stay equal to the TNodeType codes.
		/// </summary>
		protected internal const short NODE_VARIABLEREF = (short)TNodeType.ntVariableReferenceNode;
		protected internal const short NODE_LITERAL = (short)TNodeType.ntLiteralNode;
		protected internal const short NODE_NUMBER = (short)TNodeType.ntNumberNode;
		protected internal const short NODE_FUNCTIONCALL = (short)TNodeType.ntFunctionCallNode;

		/// <summary>
		/// These equal the TResultType values, from rtNodeset 0 to rtString 3.
		/// </summary>
		protected internal const int FINFO_NODESET = (int)TResultType.rtNodeset;
		protected internal const int FINFO_BOOLEAN = (int)TResultType.rtBoolean;
		protected internal const int FINFO_NUMBER = (int)TResultType.rtNumber;
		protected internal const int FINFO_STRING = (int)TResultType.rtString;

		protected internal const char LEFT_BRACKET = '(';
		protected internal const char RIGHT_BRACKET = ')';
		protected internal const char LEFT_SQBRACKET = '[';
		protected internal const char RIGHT_SQBRACKET = ']';
		protected internal const char QUOTE = '"';
		protected internal const char APOSTROFE = '\'';
		protected internal const char COMMA = ',';
		protected internal const char DOT = '.';
		protected internal const char COLON_ELSYMBOL = ':';
		/// <summary>
		/// This is the string form of COLON_ELSYMBOL.
		/// </summary>
		protected internal const string COLON = ":";
		protected internal const char DOLLAR_ELSYMBOL = '$';
	}
}
