namespace Oblatix.ManicTime.Shared.AppSettings;

public interface IGlobalAppSettingsSnapshot
{
    /// <summary>The merged settings of every layer.</summary>
    DynamicSettings Settings { get; }

    T Get<T>(string path);

    /// <summary>The value as text (an object or list as JSON), or null when absent.</summary>
    string Get(string path);

    /// <summary>False when a layer forbids overriding the path, a part of it or a key under it.</summary>
    bool CanUpdate(string path);
}
