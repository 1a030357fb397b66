/*
 * Makes Json.NET read and write dates with a format string given by the caller, not the default
 * ISO 8601 format.
 */
using Newtonsoft.Json.Converters;

namespace SyteRen.Utils
{
    public class CustomDateTimeFormatConverter : IsoDateTimeConverter
    {
        public CustomDateTimeFormatConverter(string format)
        {
            this.DateTimeFormat = format;
        }
    }
}
