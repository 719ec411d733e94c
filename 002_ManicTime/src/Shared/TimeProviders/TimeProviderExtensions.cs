namespace Oblatix.ManicTime.Shared.TimeProviders;

public static class TimeProviderExtensions
{
    /// <summary>
    /// The value is always the UTC time; kind only relabels it, without conversion.
    /// </summary>
    public static DateTime GetUtcDateTimeNow(this TimeProvider timeProvider, DateTimeKind kind) =>
        DateTime.SpecifyKind(timeProvider.GetUtcNow().UtcDateTime, kind);

    /// <summary>
    /// Midnight of the provider's local date, with Kind Unspecified.
    /// </summary>
    public static DateTime GetLocalDateTimeToday(this TimeProvider timeProvider) => timeProvider.GetLocalNow().Date;

    /// <summary>The time in the clock's (SettingsTimeProvider's) local time zone.</summary>
    public static DateTimeOffset ToClockLocalTime(this DateTimeOffset time) =>
        TimeZoneInfo.ConvertTime(time, SettingsTimeProvider.Current.LocalTimeZone);
}
