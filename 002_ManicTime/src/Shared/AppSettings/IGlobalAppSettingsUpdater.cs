namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// Changes to the user's settings file; nothing is written until CommitAsync. Only one updater is
/// open at a time: disposing it lets the next one start.
/// </summary>
public interface IGlobalAppSettingsUpdater : IDisposable
{
    void Update(string path, object value, UpdateOptions options = UpdateOptions.None);

    void Delete(string path);

    Task CommitAsync(CancellationToken cancellationToken = default);
}
