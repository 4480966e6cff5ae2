/*
 * Formats a TimeSpan, picked by its total size, as seconds, minutes and seconds, or hours, minutes
 * and seconds, always with three decimals and the invariant culture's dot.
 */
using System;
using System.Globalization;

namespace LORVIVIO.Base.Extensions
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// Time span as "1.500s", "1m 23.250s" or "1h 02m 03.000s".
        /// </summary>
        /// <param name="span"></param>
        /// <returns></returns>
        public static string ToHumanReadableString(this TimeSpan span)
        {
            // Seconds within the current minute: 3723 s gives 3, printed as "1h 02m 03.000s".
            double seconds = span.TotalSeconds % 60;
            if (span.TotalHours >= 1)
            {
                // Hours are not capped at 24, so whole days fold into the hour count.
                return String.Format(CultureInfo.InvariantCulture, "{0}h {1:00}m {2:00.000}s",
                    (int)span.TotalHours, span.Minutes, seconds);
            }
            if (span.TotalMinutes >= 1)
            {
                return String.Format(CultureInfo.InvariantCulture, "{0}m {1:00.000}s", span.Minutes, seconds);
            }
            return String.Format(CultureInfo.InvariantCulture, "{0:0.000}s", span.TotalSeconds);
        }
    }
} // LORVIVIO.Base.Extensions namespace
