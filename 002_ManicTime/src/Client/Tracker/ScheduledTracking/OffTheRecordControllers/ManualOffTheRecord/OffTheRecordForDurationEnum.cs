namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;

public enum OffTheRecordForDurationEnum
{
    FifteenMinutes,
    OneHour,
    UntilTomorrow,
}
