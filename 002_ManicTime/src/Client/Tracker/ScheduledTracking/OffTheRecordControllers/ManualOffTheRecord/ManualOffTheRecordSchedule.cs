namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;

public class ManualOffTheRecordSchedule
{
    public void SetOffTheRecord(bool offTheRecord) => throw new NotImplementedException("issue 4");
}
