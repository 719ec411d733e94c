namespace ManicTime.Client.Synchronization;

/// <summary>The device this client publishes as, kept under "serverDevice" (the wizard's device step sets it; the first sync makes a new one).</summary>
public record ServerDevice(string Id, string Name)
{
    public const string SettingsKey = "serverDevice";
}
