using System.Reactive.Linq;
using System.Reactive.Subjects;
using ManicTime.Client.ScheduledTracking;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.ObservableClocks;
using Oblatix.ManicTime.Shared.TimeProviders;

namespace ManicTime.Client.Tracker.ScheduledTracking;

/// <summary>Whether tracking is off the record (by hand, or until a time when it goes back on by itself).</summary>
public class OffTheRecordStateUpdater
{
    private readonly BehaviorSubject<ScheduledOffTheRecordStateChanged> _state = new(new(false));
    private readonly BehaviorSubject<ManualOffTheRecordEnabledChanged> _manualEnabled = new(new(true));
    private readonly object _sync = new();
    private ITimer _backOnTimer;

    public IObservable<ScheduledOffTheRecordStateChanged> Observe() => _state.DistinctUntilChanged(s => s.IsOffTheRecord);

    public BehaviorSubject<ManualOffTheRecordEnabledChanged> ObserveManualOffTheRecordEnabled() => _manualEnabled;

    /// <summary>Goes off the record (until the given time, or until told otherwise) or back on; a new call replaces a running schedule.</summary>
    public void SetOffTheRecord(bool offTheRecord, DateTimeOffset? until = null)
    {
        lock (_sync)
        {
            _backOnTimer?.Dispose();
            _backOnTimer = offTheRecord && until is { } end
                ? SettingsTimeProvider.Current.CreateTimer(_ => SetOffTheRecord(false), null, end - ObservableClock.Now, Timeout.InfiniteTimeSpan)
                : null;
            ApplicationLog.WriteInfo(offTheRecord ? $"Off the record{(until == null ? "" : " until " + until)}" : "On the record");
            _state.OnNext(new ScheduledOffTheRecordStateChanged(offTheRecord));
        }
    }
}
