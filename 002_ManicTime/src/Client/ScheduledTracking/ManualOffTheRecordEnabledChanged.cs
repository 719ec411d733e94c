namespace ManicTime.Client.ScheduledTracking;

/// <summary>Whether the user may switch off the record by hand.</summary>
public class ManualOffTheRecordEnabledChanged(bool enabled)
{
    public bool Enabled { get; } = enabled;
}
