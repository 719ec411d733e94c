namespace Oblatix.ManicTime.Shared.AppSettings;

public enum SettingsScope
{
    Global
}

public class ScopedDynamicSettings(SettingsScope scope, DynamicSettings settings)
{
    public SettingsScope Scope { get; } = scope;
    public DynamicSettings Settings { get; } = settings;

    public static IReadOnlyList<ScopedDynamicSettings> GlobalList(DynamicSettings settings) =>
        [new ScopedDynamicSettings(SettingsScope.Global, settings)];
}

public static class ScopedDynamicSettingsExtensions
{
    /// <summary>
    /// Throws unless the list holds exactly one Global entry.
    /// </summary>
    public static DynamicSettings GlobalSingle(this IReadOnlyList<ScopedDynamicSettings> settings) =>
        settings.Single(a => a.Scope == SettingsScope.Global).Settings;
}
