namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// A layer of settings; observers get the new list whenever it changes.
/// </summary>
public interface IDynamicSettingsSource : IObservable<IReadOnlyList<ScopedDynamicSettings>>, IDisposable
{
    IReadOnlyList<ScopedDynamicSettings> Settings { get; }
}
