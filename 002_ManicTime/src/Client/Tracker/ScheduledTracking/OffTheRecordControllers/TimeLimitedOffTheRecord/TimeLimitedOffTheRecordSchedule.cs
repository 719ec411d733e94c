using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.ObservableClocks;
using Oblatix.ManicTime.Shared.TimeProviders;

namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord;

public class TimeLimitedOffTheRecordSchedule(OffTheRecordStateUpdater offTheRecordStateUpdater, GlobalAppSettings appSettings)
{
    public void ScheduleForDuration(OffTheRecordForDurationEnum duration)
    {
        var now = ObservableClock.Now;
        offTheRecordStateUpdater.SetOffTheRecord(true, duration switch
        {
            OffTheRecordForDurationEnum.FifteenMinutes => now.AddMinutes(15),
            OffTheRecordForDurationEnum.OneHour => now.AddHours(1),
            _ => NextDayStart(now, appSettings.GetSnapshot().GetDayStartShift()),
        });
    }

    /// <summary>When the next day starts: tomorrow's local midnight plus the day-start shift.</summary>
    public static DateTimeOffset NextDayStart(DateTimeOffset now, TimeSpan dayStartShift)
    {
        var start = now.ToLocalDateOnly(dayStartShift).AddDays(1).ToDateTime(TimeOnly.MinValue) + dayStartShift;
        return new DateTimeOffset(start, SettingsTimeProvider.Current.LocalTimeZone.GetUtcOffset(start));
    }
}
