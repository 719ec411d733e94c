namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

public class ApplicationInfo
{
    public string? ProcessPath { get; set; }
    public int? ProcessId { get; set; }
}
