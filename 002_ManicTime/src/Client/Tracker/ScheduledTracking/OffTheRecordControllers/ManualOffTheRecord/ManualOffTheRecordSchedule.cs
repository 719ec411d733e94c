namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;

public class ManualOffTheRecordSchedule(OffTheRecordStateUpdater offTheRecordStateUpdater)
{
    public void SetOffTheRecord(bool offTheRecord) => offTheRecordStateUpdater.SetOffTheRecord(offTheRecord);
}
