/*
 * Holds two static short values for SBXMLCore, each starting at zero.
 */
using SBUtils;
using SBXMLDefs;

namespace SBXMLCore
{
	internal static class TElXMLDelayLoadModeType
	{
		public static short Value = 0;
	}
	
	internal static class TElXMLDelayLoadMode
	{
		public static short Value = 0;
	}
	
} // namespace SBXMLCore
