using System.Reflection;
using ManicTime.Client.Licensing;
using ManicTime.Client.Tracker.EventTracking.Events;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.ScheduledTracking;
using ManicTime.Client.Tracker.TimelineCommandGenerators.TimelineFactories;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.ObservableClocks;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.TimeProviders;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace ManicTime.Client.Tracker.Tracking;

/// <summary>
/// Polls the active application while the licence is valid and tracking is on the record, and records it (Applications), its
/// document (Documents) and computer use (ComputerUsage). A change ends the running activity and starts the next; a pause ends them.
/// </summary>
public class ActivityTracker(
    IActiveApplicationSource applicationSource,
    IEnumerable<IDocumentRetreiver> documentRetreivers,
    IEnumerable<IApplicationStatusProvider> statusProviders,
    ApplicationGroupValueProvider groupValueProvider,
    TrackingDatabase database,
    OffTheRecordStateUpdater offTheRecordStateUpdater,
    IObservableLicenseStatus observableLicenseStatus) : IStartupService
{
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);
    private static readonly string Applications = ChangeLogSchemas.Application.Type.Name, Documents = ChangeLogSchemas.Document.Type.Name,
        ComputerUsage = ChangeLogSchemas.ComputerUsage.Type.Name;
    private const string Active = "Active";

    private readonly object _sync = new();
    private readonly IApplicationStatusProvider[] _statusProviders = statusProviders
        .OrderByDescending(p => p.GetType().GetCustomAttribute<ApplicationStatusProviderAttribute>()?.ApplicationStatusPriority ?? ApplicationStatusPriority.Normal)
        .ToArray();
    private ITimer _timer;
    private IDisposable _offTheRecordSubscription;
    private bool _offTheRecord, _opened, _stopped;
    private (long Id, string Key)? _application, _document, _usage;

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        _offTheRecordSubscription = offTheRecordStateUpdater.Observe().SafeSubscribe(e =>
        {
            lock (_sync)
            {
                _offTheRecord = e.IsOffTheRecord;
                if (_offTheRecord)
                    EndAll(ObservableClock.Now);
            }
        });
        _timer = SettingsTimeProvider.Current.CreateTimer(_ => Poll(), null, TimeSpan.Zero, PollInterval);
        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _timer?.Dispose();
        _offTheRecordSubscription?.Dispose();
        lock (_sync)
        {
            _stopped = true;
            EndAll(ObservableClock.Now);
        }
        return Task.CompletedTask;
    }

    private void Poll()
    {
        lock (_sync)
        {
            var now = ObservableClock.Now;
            try
            {
                if (_stopped || _offTheRecord || !observableLicenseStatus.LicenseStatus.IsValid())
                {
                    EndAll(now);
                    return;
                }
                if (!_opened)
                {
                    database.Open();
                    _opened = true;
                }
                Track(ref _usage, Active, now, () => database.StartActivity(ComputerUsage,
                    database.GetGroupId(ComputerUsage, Active, Active, () => (null, null, null)), Active, now, null, null));
                RecordApplication(applicationSource.GetActiveApplication(), now);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(nameof(ActivityTracker), ex);
            }
        }
    }

    private void RecordApplication(ApplicationChanged? application, DateTimeOffset now)
    {
        if (application == null)
        {
            End(ref _application, now);
            End(ref _document, now);
            return;
        }
        // The document first: a status read after it knows at least as much as the document.
        var info = new ApplicationInfo { ProcessPath = application.ProcessPath, ProcessId = application.ProcessId };
        var document = documentRetreivers.Select(r => r.GetDocument(info)).FirstOrDefault(d => d != null);
        var process = new ActiveProcess { ProcessPath = application.ProcessPath, ProcessId = application.ProcessId };
        var status = _statusProviders.Select(p => p.GetApplicationStatus(process, IntPtr.Zero)).FirstOrDefault(s => s != null)?.ToString();

        var name = application.ProcessName ?? Path.GetFileNameWithoutExtension(application.ProcessPath);
        var key = (application.ProcessPath ?? name).ToLowerInvariant();
        var title = string.IsNullOrEmpty(application.WindowTitle) ? name : application.WindowTitle;
        long Group(string schema) => database.GetGroupId(schema, key, name, () => GroupValues(application));

        Track(ref _application, $"{key}|{title}|{status}", now, () => database.StartActivity(Applications, Group(Applications), title, now, null, status));
        Track(ref _document, document == null ? null : $"{key}|{document.DocumentType}{document.Document}|{document.Name}|{status}", now,
            () => database.StartActivity(Documents, Group(Documents), document.Name ?? document.Document, now, document, status));
    }

    private (int?, byte[], byte[]) GroupValues(ApplicationChanged application)
    {
        int? color = null;
        try
        {
            color = groupValueProvider.Color(application);
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(nameof(ActivityTracker), ex);
        }
        return (color, groupValueProvider.Icon16(application), groupValueProvider.Icon32(application));
    }

    private void Track(ref (long Id, string Key)? running, string? key, DateTimeOffset now, Func<long> start)
    {
        if (key != null && running?.Key == key)
        {
            database.SetEndTime(running.Value.Id, now);
            return;
        }
        End(ref running, now);
        if (key != null)
            running = (start(), key);
    }

    private void End(ref (long Id, string Key)? running, DateTimeOffset now)
    {
        if (running is { } r)
            database.SetEndTime(r.Id, now);
        running = null;
    }

    private void EndAll(DateTimeOffset now)
    {
        End(ref _application, now);
        End(ref _document, now);
        End(ref _usage, now);
    }
}
