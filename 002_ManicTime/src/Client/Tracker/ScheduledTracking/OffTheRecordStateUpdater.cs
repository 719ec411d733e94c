using System.Reactive.Subjects;
using ManicTime.Client.ScheduledTracking;

namespace ManicTime.Client.Tracker.ScheduledTracking;

public class OffTheRecordStateUpdater
{
    public IObservable<ScheduledOffTheRecordStateChanged> Observe() => throw new NotImplementedException("issue 4");

    public BehaviorSubject<ManualOffTheRecordEnabledChanged> ObserveManualOffTheRecordEnabled() => throw new NotImplementedException("issue 4");
}
