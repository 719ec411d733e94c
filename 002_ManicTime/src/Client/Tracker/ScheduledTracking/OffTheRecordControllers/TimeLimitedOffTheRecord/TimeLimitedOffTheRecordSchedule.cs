using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;

namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord;

public class TimeLimitedOffTheRecordSchedule
{
    public void ScheduleForDuration(OffTheRecordForDurationEnum duration) => throw new NotImplementedException("issue 4");
}
