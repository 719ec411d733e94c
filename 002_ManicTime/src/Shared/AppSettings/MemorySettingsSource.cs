using System.Reactive.Subjects;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Only the first write to _settings is not published: subscribers see changes made through
/// Settings after they subscribe.
/// </summary>
public class MemorySettingsSource(DynamicSettings settings) : IDynamicSettingsSource
{
    private readonly Subject<IReadOnlyList<ScopedDynamicSettings>> _subject = new();
    private IReadOnlyList<ScopedDynamicSettings> _settings = ScopedDynamicSettings.GlobalList(settings);

    public IReadOnlyList<ScopedDynamicSettings> Settings
    {
        get => _settings;
        // The field is stored before OnNext, so an observer that reads Settings during the
        // callback sees the new list.
        protected set => _subject.OnNext(_settings = value);
    }

    /// <summary>
    /// The subject replays nothing; a new subscriber must read Settings for the current list.
    /// </summary>
    public IDisposable Subscribe(IObserver<IReadOnlyList<ScopedDynamicSettings>> observer) => _subject.Subscribe(observer);

    public void Dispose() => _subject.Dispose();
}
