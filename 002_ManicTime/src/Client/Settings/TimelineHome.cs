namespace ManicTime.Client.Settings;

/// <summary>Where a timeline lives: on this device (published to the server) or on the server.</summary>
public enum TimelineHome
{
    Device,
    Server
}
