/*
 * Formats a DateTime or DateTimeOffset as local time, using the current culture's short date
 * pattern, a space, then its short time pattern. Under en-US that gives "M/d/yyyy h:mm tt".
 */
using System;
using System.Globalization;

namespace GALVATRA.CompetitionSystem.BLL.Extension
{
    public static class DateTimeExtensions
    {
        public static String AsLocalTimeText(this DateTime time)
        {
            var dateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            var timeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            var dateTimeFormat = dateFormat + " " + timeFormat;

            // ToLocalTime treats an Unspecified-kind value as UTC and returns a Local-kind value
            // unchanged.
            return time.ToLocalTime().ToString(dateTimeFormat);
        }

        public static String AsLocalTimeText(this DateTimeOffset time)
        {
            var dateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            var timeFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            var dateTimeFormat = dateFormat + " " + timeFormat;

            // The offset is first moved to the machine's local offset; DateTime then drops the
            // offset so only the wall-clock text remains.
            return time.ToLocalTime().DateTime.ToString(dateTimeFormat);
        }
    }
}
