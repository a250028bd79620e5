/*
 * Parses an unsigned decimal literal into the TElNumber the node holds, keeping the integer and
 * fraction digits as separate strings, and hands out copies of it through GetResNumber.
 */
using System;
using System.Runtime.InteropServices;

namespace SBXMLPath
{
	// TElNumberNode
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
    public class TElNumberNode : TElXPathNode
	{
		internal TElNumber Number;

		public TElNumberNode(TElXPath XPath) : base(XPath)
		{
            m_iNodeType = NODE_NUMBER;
            Number = new TElNumber();
		}

		public static TElXPathNode CreateNode(String sQuery, TElXPath XPath)
		{
			TElXPathNode retVal = null;

			// Empty text is not a number.
			if (sQuery.Length == 0)
				return retVal;
			Boolean bDot = false;

			String sInt = "";
			String sFraction = "";

			int iLen = sQuery.Length;

		    // Digits collect in sFraction, and the first dot moves them to sInt, so whatever
		    // follows the dot becomes the fraction. "3.14" ends with sInt "3" and sFraction "14",
		    // and ".5" gives an empty sInt. A second dot, a sign or any other character rejects
		    // the text.
		    for (int i=1; i <= iLen; i++)
		    {
			    if (sQuery[i - 1] == DOT)
			    {
				    if (bDot)
					    return retVal;
				    bDot = true;
				    sInt = sFraction;
				    sFraction = "";
			    }
			    else
				    if (IsDigit(sQuery[i - 1]))
					    sFraction = sFraction + sQuery[i - 1];
				    else
					    return retVal;

		    }

			// "34."
		    if ((bDot)&&(sFraction.Length == 0))
			    return retVal;

		    // Without a dot, all the collected digits form the integer part.
		    if (!bDot)
		    {
			    sInt = sFraction;
			    sFraction = "";
		    }

		    retVal = new TElNumberNode(XPath);
		    
		    (retVal as TElNumberNode).Number.m_sInt = sInt;
		    (retVal as TElNumberNode).Number.m_sFraction = sFraction;
		    (retVal as TElNumberNode).Number.m_bIsNaN = false;
		    // Written again from its value, so "2.0" and "007" read as 2 and 7 in string() and
		    // positions.
		    (retVal as TElNumberNode).Number.SetReal((retVal as TElNumberNode).Number.GetReal());

            return retVal;
        }



		/// <summary>
		/// Returns a new TElNumber with the same four fields, so a caller can change it without
		/// altering this node's Number.
		/// </summary>
		public TElNumber GetResNumber()
		{
			TElNumber Res = new TElNumber();
			Res.m_sInt = Number.m_sInt;
			Res.m_sFraction = Number.m_sFraction;
			Res.m_bIsNaN = Number.m_bIsNaN;
			Res.m_bIsNegatif = Number.m_bIsNegatif;
			return Res;
		}

	}



}
