/*
 * Parses a variable reference such as $v or $ns:v into a node holding its prefix and local name.
 * The node is evaluated by looking up the joined name through the owning XPath object's
 * GetVariableValue. The value found is copied into a fresh object of the matching kind (node set,
 * boolean, number or string) and reported through iType and the corresponding output.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using SBXMLCore;

namespace SBXMLPath
{
	// TElVariableReferenceNode
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	[ComVisible(true)]
    public class TElVariableReferenceNode : TElXPathNode
	{

		String           Prefix;
		String		   LocalPart;

		public TElVariableReferenceNode(TElXPath XPath) : base(XPath)
		{
            m_iNodeType = NODE_VARIABLEREF;
		}

		public static TElXPathNode CreateNode(String sQuery, TElXPath XPath)
		{
			TElXPathNode retVal = null;

			if (sQuery.Length == 0)
				return retVal;


			// A reference must begin with the dollar sign; anything else yields null.
			if (sQuery[0] != DOLLAR_ELSYMBOL)
				return retVal;

			// GetNCName is handed the query after the leading dollar, and it
			// moves sQuery past the name it reads.
			String sPrefix = GetNCName(sQuery.Substring(1), ref sQuery);
			if (sPrefix.Length == 0)
				return retVal;

			String  sLocalPart = null;

			// Any text after the first name must be a colon followed by a second name. "$ns:v"
			// gives Prefix "ns" and LocalPart "v", while "$v x" is rejected because a space
			// follows the name.
			if (sQuery.Length > 0)
			{
				if (sQuery[0] != COLON_ELSYMBOL)
					return retVal;

				sLocalPart = GetNCName(sQuery.Substring(1,sQuery.Length - 1), ref sQuery);

				if (sLocalPart.Length == 0)
					return retVal;

				retVal = new TElVariableReferenceNode(XPath);
				(retVal as TElVariableReferenceNode).Prefix = sPrefix;
				(retVal as TElVariableReferenceNode).LocalPart = sLocalPart;
			}
			else
			{
				// A plain "$v" gets an empty prefix and LocalPart "v".
				retVal = new TElVariableReferenceNode(XPath);
				(retVal as TElVariableReferenceNode).Prefix = "";
				(retVal as TElVariableReferenceNode).LocalPart = sPrefix;
			}

			return retVal;
		}

		public void GetResultLocal(TElXMLDOMNode Context,
						   ArrayList InList, ref int iType,
						   ref ArrayList List, ref TElBoolean bBoolean,
						   ref TElNumber nNumber, ref TElString sString)
		{
			// The lookup key is the name as written, with the prefix and COLON included when there
			// is a prefix.
			String sName = null;
			if (Prefix.Length > 0)
				sName = Prefix + COLON;
			sName += LocalPart;

			Object obj =  m_XPath.GetVariableValue(sName);

			// iType -1 with every output null is what the caller gets for an unknown variable or
			// for a value of any other type.
			iType = -1;
			List = null;
			bBoolean = null;
			nNumber = null;
			sString = null;

			if (obj == null)
				return;

			// The value is copied, not handed out: node-set items go into a new ArrayList, and the
			// other kinds into new objects with the same fields.
			if (obj is TElXMLNodeSet)
			{
				iType = FINFO_NODESET;
				List = new ArrayList();

				int iEnd = (obj as TElXMLNodeSet).Count - 1;
				for (int i=0; i <= iEnd; i++)
					List.Add((obj as TElXMLNodeSet)[i]);
			}
			else 
				if (obj is TElBoolean)
				{
					iType = FINFO_BOOLEAN;
					bBoolean = new TElBoolean();
					bBoolean.m_bValue = (obj as TElBoolean).m_bValue;
					bBoolean.m_bIsNaN = (obj as TElBoolean).m_bIsNaN;
				}
				else
					if (obj is TElNumber)
					{
						iType = FINFO_NUMBER;
						nNumber = new TElNumber();
						nNumber.m_sInt = (obj as TElNumber).m_sInt;
						nNumber.m_sFraction = (obj as TElNumber).m_sFraction;
						nNumber.m_bIsNaN = (obj as TElNumber).m_bIsNaN;
						nNumber.m_bIsNegatif = (obj as TElNumber).m_bIsNegatif;
					}
					else
						if (obj is TElString)
						{
							iType = FINFO_STRING;
							sString = new TElString();
							sString.m_sValue = (obj as TElString).m_sValue;
							sString.m_bIsNaN = (obj as TElString).m_bIsNaN;
						}
			
		}

	}

}
