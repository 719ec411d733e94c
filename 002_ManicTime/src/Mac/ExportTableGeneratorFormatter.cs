/*
 * Prepares values for an export table: line endings in text become "\n", date-times come out as
 * plain DateTime values, and durations come out as TimeSpan values.
 */
using Oblatix.ManicTime.Shared.TimeProviders;
using System;

namespace ManicTime.Mac
{
    /// <summary>
    /// Formats export table values based on desktop special requirements.
    /// </summary>
    public class ExportTableGeneratorFormatter
    {
        public string GetStringValue(string value)
        {
            // "\r\n" is replaced first so each pair becomes one "\n", not two; a null value stays
            // null.
            return value?.Replace("\r\n", "\n").Replace("\r", "\n");
        }

        public DateTime FormatAsDateTime(DateTimeOffset dateTimeOffset)
        {
            // The offset is dropped and the clock time as seen in that offset is kept.
            return dateTimeOffset.DateTime;
        }

        public DateTime FormatAsDateTime(DateTime dateTime)
        {
            return dateTime;
        }

        public TimeSpan FormatAsDuration(TimeSpan timeSpan)
        {
            return timeSpan;
        }

        public TimeSpan FormatAsDuration(DateTime dateTime)
        {
            // Only the time of day is kept, e.g. 1:30 on any date yields 1 hour 30 minutes.
            return dateTime.TimeOfDay;
        }

        public TimeSpan FormatAsDuration(DateTimeOffset dateTimeOffset)
        {
            return dateTimeOffset.TimeOfDay;
        }
    }
}
