using System;
using System.Runtime.InteropServices;
using SBXMLCore;

namespace SBXMLSec
{
	/// <summary>Called by TElXMLFormatter for each element it writes; the handler may set text to put before the start tag and after the children.</summary>
	public delegate void TSBXMLFormatElementEvent(object Sender, TElXMLDOMElement Element, int Level, string Path, ref string StartTagWhitespace, ref string EndTagWhitespace);

	/// <summary>Called by TElXMLFormatter for each text it writes; the handler may replace the text.</summary>
	public delegate void TSBXMLFormatTextEvent(object Sender, ref string Text, short TextType, int Level, string Path);

	/// <summary>The descriptor set of TElXMLDescriptorMap: RFC labels, .NET labels and order, or the user's own.</summary>
	[ComVisible(true)]
	public enum TElXMLRDNCompatibilityMode
	{
		RFC,
		DotNET,
		Custom
	}
}
