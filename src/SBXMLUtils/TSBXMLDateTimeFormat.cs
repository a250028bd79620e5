namespace SBXMLUtils
{
	public enum TSBXMLDateTimeFormat
	{
		/// <summary>
		/// xdfYear is 0, so it is the default of an unset field.
		/// </summary>
		xdfYear,
		xdfYearMonth,
		xdfFullDate,
		xdfDateHoursMinutes,
		xdfDateTimeWithSeconds,
		xdfDateTimeWithSecondFraction,
		xdfFullDateTime
	}
}
