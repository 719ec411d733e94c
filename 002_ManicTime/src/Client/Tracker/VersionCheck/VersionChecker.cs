using System.Reactive.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using IHttpMessageHandlerFactory = Oblatix.ManicTime.Shared.Http.HttpRequestSending.IHttpMessageHandlerFactory;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.SystemInformation;

namespace ManicTime.Client.Tracker.VersionCheck;

/// <summary>
/// When "automaticVersionCheck.enabled", asks "automaticVersionCheck.url"/{applicationName} for the newest version
/// ({"version","downloadUrl"}), at most once a day, each time someone starts observing.
/// </summary>
public class VersionChecker(GlobalAppSettings appSettings, IHttpMessageHandlerFactory handlerFactory)
{
    public const string UrlKey = "automaticVersionCheck.url";
    public const string ApplicationNameKey = "automaticVersionCheck.applicationName";
    private static readonly TimeSpan CheckInterval = TimeSpan.FromDays(1);
    private readonly BehaviorSubject<VersionDetails?> _newVersion = new(null);
    private DateTimeOffset _lastCheck = DateTimeOffset.MinValue;

    /// <summary>The newer version found by the last check; null until one is found.</summary>
    public VersionDetails? NewVersionDetails { get; private set; }

    /// <summary>
    /// Deferred so each subscription decides whether to check. The subject replays its latest
    /// value, which is null until a newer version is found.
    /// </summary>
    public IObservable<VersionDetails?> ObserveVersionUpdateAvailability() => Observable.Defer(() =>
    {
        if (DateTimeOffset.Now - _lastCheck > CheckInterval)
        {
            // Set before the check starts, so observers arriving during it do not start another
            // within the day.
            _lastCheck = DateTimeOffset.Now;
            CheckAsync().Forget();
        }
        return _newVersion;
    });

    private async Task CheckAsync()
    {
        var settings = appSettings.GetSnapshot();
        var url = settings.Get(UrlKey);
        var name = settings.Get(ApplicationNameKey);
        if (!settings.Get<bool>(GlobalAppSettingsExtensions.AutomaticVersionCheckEnabledKey) || url == null || name == null)
        {
            // Nothing was checked: the next observer asks again (the check may have been turned on).
            _lastCheck = DateTimeOffset.MinValue;
            return;
        }
        try
        {
            // A trailing slash is dropped: "base/" and "app" give "base/app".
            url = url.TrimEnd('/') + "/" + name;
            using var client = new HttpClient(handlerFactory.Create(null, url));
            var details = JsonConvert.DeserializeObject<VersionDetails>(await client.GetStringAsync(url).ConfigureAwait(false));
            // A missing or unparsable version, or one not above the running version, publishes
            // nothing.
            if (Version.TryParse(details?.Version, out var version) && version > SystemInfo.Current.ApplicationVersion)
            {
                NewVersionDetails = details;
                _newVersion.OnNext(details);
            }
        }
        catch (Exception e) when (e is HttpRequestException or JsonException or TaskCanceledException)
        {
            // A failed check is retried by the next observer, not a day later.
            _lastCheck = DateTimeOffset.MinValue;
            ApplicationLog.WriteInfo($"Version check at {url} failed: {e.Message}");
        }
    }
}
