/*
 * Exposes the constants and static helpers of __Global under a second, COM-visible class name,
 * Unit.
 */
namespace SBXMLSec
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class Unit: __Global {}
}
