namespace SBXMLCore
{
	public partial class TElXMLDOMNodeList
	{
		/// <summary>Children of aNode whose name matches aFilter ("*" for all), in any namespace.</summary>
		public TElXMLDOMNodeList(TElXMLDOMNode aNode, string aFilter, bool aOwnNode) : this(aNode, "*", aFilter, aOwnNode)
		{
		}

		/// <summary>All children of aNode.</summary>
		public TElXMLDOMNodeList(TElXMLDOMNode aNode, bool aOwnNode) : this(aNode, "*", "*", aOwnNode)
		{
		}
	}
}
