/*
 * Represents a DOM document fragment node. The constructor gives it DOM node type 11 and the name
 * "#document-fragment", parsing from a stream always reports failure, and saving writes nothing.
 */
using SBUtils;
using SBXMLCharsets;
using SBXMLDefs;
using SBXMLPath;

namespace SBXMLCore
{
	/// <summary>
	/// TElXMLDOMDocumentFragment
	/// <para>
	/// Unimplemented node
	/// </para>
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class TElXMLDOMDocumentFragment : TElXMLDOMNode
	{
		protected internal TElXMLDOMDocumentFragment(TElXMLDOMDocument aOwner)
			: base(aOwner)
		{
			fNodeType = 11;
			fNodeName = "#document-fragment";
		}
		
		protected internal override bool  ParseFromStream(short Mode, bool aReload)
		{
			bool Result;
			
			// Returning false makes SafeParseFromStream in the base node put the parser back where
			// this parse began.
			Result = false;
			
			return Result;
		}
		
		protected internal override void  InternalSaveToStream(short aMethod)
		{
		}
	}
}
