using ManicTime.Client.Settings;

namespace ManicTime.Client.Synchronization;

/// <summary>
/// SchemaName is the schema type's name, as ConfigurationService fills it.
/// </summary>
public record SettingsServerTimeline(string SchemaName, TimelineHome Home);
