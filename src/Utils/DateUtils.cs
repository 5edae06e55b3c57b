/*
 * Formats nullable dates and re-formats timestamp strings. Every method catches its own failures,
 * logs a warning and returns an empty string instead of throwing.
 */
using System;
using System.Globalization;
using Evritra.Modern.Utilities.Services.Logging;

namespace Evritra.HardwareScanPlugin.Utils
{
    public static class DateUtils
    {
        public static string DEFAULT_TIME_STAMP = "MM/dd/yyyy HH:mm:ss";
        public static string CLI_TIMESTAMP_FORMAT = "yyyyMMddHHmmss";
        public static string DEFAULT_OUTPUT_FORMAT = "yyyy/MM/dd HH:mm:ss";

        private static string DEFAULT_CULTURE = "en-US";
        /// <summary>
        /// Dates before this year format as empty, as if no date were set.
        /// </summary>
        private static int MINIMUM_USEFUL_YEAR = 1980;
        public static string GetFormattedDate(DateTime? date)
        {
            return GetFormattedDate(date, DEFAULT_TIME_STAMP);
        }

        /// <summary>
        /// Converts the Date provided into the format specified, removing the "-" when used instead of "/".
        /// </summary>
        /// <param name="date"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static string GetFormattedDate(DateTime? date, string format)
        {
            // en-US pins month and day names regardless of the machine's culture.
            CultureInfo culture = new CultureInfo(DEFAULT_CULTURE);
            string strDate;
            try
            {
               if (date != null && date.Value.Year >= MINIMUM_USEFUL_YEAR)
                    strDate = date.Value.ToString(format, culture);
                else
                    strDate = string.Empty;
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Warning, "Couldn't format date: " + e.Message);
                strDate = "";
            }
            return FormatDateOutput(strDate);
        }

        private static string FormatDateOutput(string strDate)
        {
            // Every '-' and '.' in the formatted text becomes '/', including ones from literal
            // text or a fractional-second separator, so the format yyyy-MM-dd yields
            // slash-separated output.
            return strDate.Replace('-', '/').Replace('.', '/');
        }

        public static string FormatTimestamp(string timestamp, string timestampFormat, string outputFormat)
        {
            string strDate;
            try
            {
                // Parsing is culture-invariant but output uses the current culture. For example,
                // input in CLI_TIMESTAMP_FORMAT and output in DEFAULT_OUTPUT_FORMAT print the
                // current culture's date separator for each '/'.
                DateTime parsedDate = DateTime.ParseExact(timestamp, timestampFormat, CultureInfo.InvariantCulture);
                strDate = parsedDate.ToString(outputFormat);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Warning, "Couldn't format date: " + e.Message);
                strDate = "";
            }
            return strDate;
        }

        public static string FormatTimestampToUtc(string timestamp)
        {
            string strDate;
            try
            {
                // Parsing uses the current culture, and a string with no offset is taken as local
                // time before conversion. The result is ISO 8601 UTC ending in Z.
                DateTime parsedDate = DateTime.Parse(timestamp);
                strDate = parsedDate.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Warning, "Couldn't format date: " + e.Message);
                strDate = "";
            }
            return strDate;
        }

        public static string FormatUtcDate(string utcDate, string timeZoneId)
        {
            DateTimeOffset utcTime;
            string strDate;
            try
            {
                // Here too a string without an offset is read as local time before the shift to
                // UTC. An unknown timeZoneId throws and so returns empty, and the result uses the
                // current culture's default format.
                utcTime = DateTime.Parse(utcDate).ToUniversalTime();
                strDate = TimeZoneInfo.ConvertTimeFromUtc(utcTime.DateTime, TimeZoneInfo.FindSystemTimeZoneById(timeZoneId)).ToString();
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Warning, "Couldn't format date: " + e.Message);
                strDate = "";
            }
            return strDate;            
        }
    }
}
