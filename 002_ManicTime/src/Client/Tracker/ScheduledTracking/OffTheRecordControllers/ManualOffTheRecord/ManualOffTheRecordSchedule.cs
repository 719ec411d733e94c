namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;

public partial class ManualOffTheRecordSchedule
{
}
