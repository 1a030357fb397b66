using System;

namespace PGNucleo
{
    public static partial class PGUtilidades
    {
        /// <summary>The local time of a Unix timestamp (seconds since 1970-01-01 UTC).</summary>
        public static DateTime ConvertFromUnixTimeStamp(double timestamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp).ToLocalTime();
        }
    }
}
