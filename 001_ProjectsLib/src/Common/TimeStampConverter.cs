using System;

namespace ProjectsLib.Common
{
    public static class TimeStampConverter
    {
        /// <summary>
        /// The server's timestamps are milliseconds since 1970-01-01 UTC; they are shown in local
        /// time, in the short date and time of the current culture.
        /// </summary>
        public static string ConvertToDateTimeString(long timestamp)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(timestamp).LocalDateTime.ToString("g");
        }
    }
}
