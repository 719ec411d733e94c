namespace ManicTime.Client.Synchronization;

public partial class SettingsServerTimeline
{
}
