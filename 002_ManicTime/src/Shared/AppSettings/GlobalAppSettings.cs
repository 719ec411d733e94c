using System.Globalization;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// The application's settings: defaults &lt; read-only sources (in the order added) &lt; the server's
/// client settings (kept under "serverClientSettings" in the user's file) &lt; the user's file
/// "UserSettings.json" in the data folder, later layers winning, except where a layer says
/// "_override": "forbid" (all its keys) or "_&lt;key&gt;AllowOverride": "forbid" (its sibling key).
/// An empty object hides nothing of the layers below.
/// </summary>
public class GlobalAppSettings
{
    public const string UserSettingsFileName = "UserSettings.json";
    public const string ServerClientSettingsKey = "serverClientSettings";

    private readonly List<IDynamicSettingsSource> _sources = [];
    private readonly SemaphoreSlim _updaterLock = new(1, 1);
    private readonly Subject<IGlobalAppSettingsSnapshot> _changes = new();
    private readonly object _sync = new();
    private string _userFilePath;
    private DynamicSettings _user;

    public DynamicSettings Defaults { get; set; } = new();

    /// <summary>Adds the release-date source (JSON text, read once).</summary>
    public void AddWebClientSources(Func<string> releaseDateJson) =>
        AddReadOnlySource(new MemorySettingsSource(new DynamicSettings(releaseDateJson())));

    public void AddReadOnlySource(IDynamicSettingsSource source) => _sources.Add(source);

    /// <summary>
    /// Merges all layers on each call. The user file is read again only when the data folder
    /// changes; otherwise the cached copy is used.
    /// </summary>
    public IGlobalAppSettingsSnapshot GetSnapshot()
    {
        lock (_sync) return Merge(LoadUser());
    }

    /// <summary>A snapshot after every commit.</summary>
    public IObservable<IGlobalAppSettingsSnapshot> Observe() => _changes;

    /// <summary>
    /// Only one updater exists at a time: this waits until the previous one is disposed. The
    /// updater starts from the user layer alone, not the merge.
    /// </summary>
    public async Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken = default)
    {
        await _updaterLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        lock (_sync) return new Updater(this, LoadUser());
    }

    // The user's file lives in the data folder that the layers below it name.
    private DynamicSettings LoadUser()
    {
        // The data folder comes from the layers below the user file, so a dataDir inside the user
        // file cannot move the file itself. A missing dataDir makes Path.Combine throw.
        var path = Path.Combine(Merge(null).Get<string>("paths.dataDir"), UserSettingsFileName);
        if (path != _userFilePath)
        {
            _user = new DynamicSettings(File.Exists(path) ? File.ReadAllText(path) : "");
            _userFilePath = path;
        }
        return _user;
    }

    private Snapshot Merge(DynamicSettings user)
    {
        // Lowest to highest: defaults, read-only sources, server client settings, user file. With
        // no user, only the first two.
        var layers = _sources.Select(a => a.Settings.GlobalSingle()).Prepend(Defaults);
        if (user != null) layers = layers.Append(new DynamicSettings(user.Root[ServerClientSettingsKey] as JObject ?? new JObject())).Append(user);

        var merged = new JObject();
        var locks = new List<string>();
        foreach (var layer in layers.Select(a => a.Root))
        {
            // Keys starting with "_" are control keys and never reach the merge; an empty object
            // counts as a leaf.
            var leaves = Leaves(layer, "").ToList();
            // A leaf is skipped when an earlier layer locked it, or when it is an empty object
            // over an existing value, so {} never clears a lower section.
            foreach (var (path, value) in leaves.Where(a => !IsLocked(locks, a.Path) && !(a.Value is JObject && new DynamicSettings(merged).GetToken(a.Path) != null)))
                DynamicSettings.Set(merged, path, value.DeepClone());
            // Locks are added after the layer is applied: the layer's own values count, and only
            // later layers are blocked.
            locks.AddRange(Forbidden(layer, ""));
            // With "_override": "forbid", every leaf this layer set is locked.
            if (IsForbid(layer["_override"])) locks.AddRange(leaves.Select(a => a.Path));
        }
        return new Snapshot(new DynamicSettings(merged), locks);
    }

    private static IEnumerable<(string Path, JToken Value)> Leaves(JObject settings, string prefix) =>
        settings.Properties().Where(a => !a.Name.StartsWith('_')).SelectMany(a => a.Value is JObject { HasValues: true } child
            ? Leaves(child, prefix + a.Name + ".")
            : [(prefix + a.Name, a.Value)]);

    /// <summary>
    /// {"tracking": {"_awayWhenInactiveForAllowOverride": "forbid"}} locks
    /// "tracking.awayWhenInactiveFor", whether or not the layer sets that key.
    /// </summary>
    private static IEnumerable<string> Forbidden(JObject settings, string prefix) =>
        settings.Properties().SelectMany(a =>
            a.Name.StartsWith('_') && a.Name.EndsWith("AllowOverride") && IsForbid(a.Value) ? [prefix + a.Name[1..^"AllowOverride".Length]]
            : a.Value is JObject child ? Forbidden(child, prefix + a.Name + ".")
            : Enumerable.Empty<string>());

    private static bool IsForbid(JToken value) => value?.Type == JTokenType.String && (string)value == "forbid";

    // A lock covers its key, the keys under it, and the objects holding it.
    private static bool IsLocked(List<string> locks, string path) =>
        locks.Any(a => a == path || a.StartsWith(path + ".") || path.StartsWith(a + "."));

    /// <summary>
    /// The path is found again because the data folder may have changed since the updater was made.
    /// If the write throws, the cache and observers keep the old settings.
    /// </summary>
    private async Task CommitAsync(DynamicSettings user, CancellationToken cancellationToken)
    {
        string path;
        lock (_sync)
        {
            LoadUser();
            path = _userFilePath;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        await File.WriteAllTextAsync(path, user.ToString(), cancellationToken).ConfigureAwait(false);
        lock (_sync) _user = user;
        _changes.OnNext(GetSnapshot());
    }

    private sealed class Snapshot(DynamicSettings settings, List<string> locks) : IGlobalAppSettingsSnapshot
    {
        public DynamicSettings Settings => settings;

        public T Get<T>(string path) => settings.Get<T>(path);

        /// <summary>
        /// Scalars become invariant text (1.5 gives "1.5", true gives "True"); objects and arrays
        /// become compact JSON; missing or null gives null.
        /// </summary>
        public string Get(string path) => settings.GetToken(path) switch
        {
            null or { Type: JTokenType.Null } => null,
            JValue value => Convert.ToString(value.Value, CultureInfo.InvariantCulture),
            var token => token.ToString(Formatting.None)
        };

        /// <summary>
        /// False where any layer, the user's own included, has locked the path.
        /// </summary>
        public bool CanUpdate(string path) => !IsLocked(locks, path);
    }

    private sealed class Updater(GlobalAppSettings owner, DynamicSettings user) : IGlobalAppSettingsUpdater
    {
        /// <summary>
        /// Changes only this updater's copy; nothing is written before CommitAsync.
        /// </summary>
        public void Update(string path, object value, UpdateOptions options = UpdateOptions.None) => user = user.Update(path, value);

        public void Delete(string path) => user = user.Delete(path);

        public Task CommitAsync(CancellationToken cancellationToken = default) => owner.CommitAsync(user, cancellationToken);

        /// <summary>
        /// Disposing lets the next GetUpdaterAsync proceed, whether or not anything was committed.
        /// </summary>
        public void Dispose() => owner._updaterLock.Release();
    }
}
