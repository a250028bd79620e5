using System;
using System.Runtime.InteropServices;


namespace SBXMLPath
{
	// TElLiteralNode
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
    public class TElLiteralNode : TElXPathNode
	{
		internal String sLiteral;

		public TElLiteralNode(TElXPath XPath) : base(XPath)
		{
            m_iNodeType = NODE_LITERAL;
		}

		public static TElXPathNode CreateNode(String sQuery, TElXPath XPath)
		{
			TElXPathNode retVal = null;

			// Surrounding spaces are trimmed so only the quoted text itself has to match.
			sQuery = CutSpaceHead(CutSpaceTail(sQuery));

			String  sText = sQuery;
			String  s = GetLiteral(sQuery, ref sQuery);
			// Text without a quoted literal is rejected, and so is any text left after the closing
			// quote, such as "'a' b". '' is the empty literal.
			if ((sText.Length < 2)||(sQuery.Length != 0))
				return retVal;

			retVal = new TElLiteralNode(XPath);
			(retVal as TElLiteralNode).sLiteral = s;

			return retVal;
		}


	}


}
