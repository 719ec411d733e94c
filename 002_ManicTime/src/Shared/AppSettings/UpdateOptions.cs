namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// How an update is written. The user's file is the only writable target here and keeps no
/// timestamps, so every option writes the value to it the same way.
/// </summary>
[Flags]
public enum UpdateOptions
{
    None = 0,
    AvoidAutoTimestamp = 1,
    DynamicSettingsFile = 2,
    Forceful = 4
}
