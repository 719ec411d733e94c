/*
 * Converts between DateTime and NSDate through the number of seconds since the Cocoa reference
 * date held in nsRef.
 */
using System;
using Foundation;

namespace ManicTime.Mac
{
    public static class NSDateExtensions
    {
        private static readonly DateTime nsRef = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static double SecondsSinceNSRefenceDate(this DateTime dt)
        {
            // dt is expected in UTC, because DateTime subtraction ignores Kind.
            return (dt - nsRef).TotalSeconds;
        }

        public static NSDate ToNSDate(this DateTime dt)
        {
            return NSDate.FromTimeIntervalSinceReferenceDate(dt.SecondsSinceNSRefenceDate());
        }

        public static DateTime ToDateTime(this NSDate nsDate)
        {
            // The result is a UTC DateTime, since AddSeconds keeps nsRef's Kind.
            return nsRef.AddSeconds(nsDate.SecondsSinceReferenceDate);
        }
    }
}
