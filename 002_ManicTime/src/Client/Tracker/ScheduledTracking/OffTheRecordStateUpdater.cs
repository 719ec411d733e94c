namespace ManicTime.Client.Tracker.ScheduledTracking;

public partial class OffTheRecordStateUpdater
{
}
