namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;

public static partial class OffTheRecordForDurationEnum
{
}
