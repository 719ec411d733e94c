namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord;

public partial class TimeLimitedOffTheRecordSchedule
{
}
