using System;
using System.Globalization;

namespace GALVATRA.ShotAnalyzer.Core.Extensions
{
    /// <summary>
    /// Formats with the invariant culture, so logs, file names and protocol texts look the same on
    /// every system locale: "{0:0.00}".Invariant(1.5) gives "1.50", never "1,50".
    /// </summary>
    public static class StringExtension
    {
        public static string Invariant(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// The message of the innermost exception, which names the real cause (a socket or SQL
        /// error under a wrapping exception).
        /// </summary>
        public static string GetInnerExceptionMessage(this Exception ex)
        {
            if (ex == null)
            {
                return String.Empty;
            }
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            return ex.Message;
        }
    }
}
