/*
 * Declares four static holders: two short values and a char initialised to zero, and a string left
 * null.
 */
namespace SBXMLDefs
{
	internal static class TElXMLCanonicalizationMethod
	{
		public static short Value = 0;
	}
	
	internal static class TElXMLTextType
	{
		public static short Value = 0;
	}
	
	internal static class XMLChar
	{
		public static char Value = '\0';
	}
	
	internal static class XMLString
	{
		public static string Value;
	}
} // namespace SBXMLDefs
