namespace ManicTime.Client.Tracker.ScheduledTracking;

public class ScheduledOffTheRecordStateChanged(bool isOffTheRecord)
{
    public bool IsOffTheRecord { get; } = isOffTheRecord;
}
