using System.Collections;

namespace SBXMLPath
{
	/// <summary>Evaluates an unknown XPath function: List holds the arguments and receives the result.</summary>
	public delegate void TSBXPathCustomFunctionEvent(object Sender, string FunctionName, ref ArrayList List);
}
