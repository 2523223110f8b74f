using System;
using System.Globalization;

namespace ElriNex
{
	// Times as the web services send them: UTC, "yyyy-MM-dd HH:mm:ss". Parsed times come back in local time.
	public static class Times
	{
		const string UTCFormat = "yyyy-MM-dd HH:mm:ss";

		public static string FormatUTCDateTime(DateTime time)
		{
			return time.ToUniversalTime().ToString(UTCFormat, CultureInfo.InvariantCulture);
		}

		public static DateTime? ParseUTCDateTime(string text)
		{
			DateTime time;
			if (DateTime.TryParseExact(text, UTCFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out time))
				return time;
			return null;
		}

		public static string FormatAsDate(DateTime time)
		{
			return time.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
		}
	}
}
