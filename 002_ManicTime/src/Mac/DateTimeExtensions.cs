/*
 * Turns a DateTime into an English phrase such as "5 minutes ago". It measures the distance from
 * the settings time provider's UTC now and picks a bucket by total seconds, with each bucket
 * reading one matching component of the span.
 */
using System;
using Oblatix.ManicTime.Shared.TimeProviders;

namespace ManicTime.Mac
{
    public static class DateTimeExtensions
    {
        public static string ToAgoString(this DateTime dt)
        {
            // Ticks are subtracted raw, with no Kind conversion, so dt is expected in UTC.
            var timeAgo = new TimeSpan(SettingsTimeProvider.Current.GetUtcDateTimeNow(DateTimeKind.Utc).Ticks - dt.Ticks);

            var totalSeconds = Math.Abs(timeAgo.TotalSeconds);

            if (totalSeconds < 60) 
            {
                return timeAgo.Seconds == 1 ? "one second ago" : timeAgo.Seconds + " seconds ago";
            }

            if (totalSeconds < 120)
            {
                return "a minute ago";
            }

            // 2700 seconds is 45 minutes; from there up to 5400 (90 minutes) the result is "an
            // hour ago", e.g. for 3000 seconds.
            if (totalSeconds < 2700) 
            {
                return timeAgo.Minutes + " minutes ago";
            }

            if (totalSeconds < 5400)
            {
                return "an hour ago";
            }

            if (totalSeconds < 86400)
            {
                return timeAgo.Hours + " hours ago";
            }

            if (totalSeconds < 172800)
            {
                return "yesterday";
            }
                
            if (totalSeconds < 2592000)
            {
                return timeAgo.Days + " days ago";
            }
            
            if (totalSeconds < 31104000) 
            {
				// Months are whole 30-day blocks, e.g. 45 days gives 1 and so "one month ago".
				int months = (int)Math.Floor(timeAgo.Days / 30.0);
				return (months > 1 ? months + " months" : "one month") + " ago";
            }

            int count = (int)Math.Floor(timeAgo.Days / 365.0);
            return (count > 1 ? count + " years" : "one year") + " ago";
        }
    }
}
