/*
 * Formats a duration by its two largest units, e.g. 1 day 2 hours gives "1d 2h", and 90 seconds
 * gives "1m 30s", or "1m" with showSeconds false.
 */
using System;
using Oblatix.ManicTime.Shared.TimeProviders;

namespace ManicTime.Mac
{
    public static class TimeSpanHelper
    {
        public static string ToShortLocalizedString(this TimeSpan timeSpan, bool showSeconds = true)
        {
            return timeSpan.TotalDays >= 1 ? timeSpan.Days + "d " + timeSpan.Hours + "h" : 
                timeSpan.TotalHours >= 1 ? timeSpan.Hours + "h " + timeSpan.Minutes + "m" : 
                    timeSpan.Minutes + "m" + (showSeconds ? " " + timeSpan.Seconds + "s" : "");
        }
    }
}
