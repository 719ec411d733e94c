using ManicTime.Client.Synchronization;

namespace ManicTime.Client.ConfigurationWizard.PublishSettingsView;

public class PublishSettingsViewPreferences
{
    public bool Skip { get; init; }
    public SettingsServerTimeline[] AvailableTimelines { get; init; }
    /// <summary>
    /// Schema type names to publish. Every publishable timeline is listed when the server has none.
    /// </summary>
    public string[] PublishTimelineTypes { get; init; }
    public bool CanUpdateTimelines { get; init; }
    public bool PublishScreenshots { get; init; }
    public bool CanUpdatePublishScreenshots { get; init; }
    public bool ShowPublishScreenshots { get; init; }
    /// <summary>
    /// Only when the stored server is kept and settings allow updating it.
    /// </summary>
    public bool ShowEditServerCommands { get; init; }
    public bool ShowTagMergeWarning { get; init; }
}
