namespace ManicTime.Client.Tracker.EventTracking.Events;

public class ApplicationChanged
{
    public string? ProcessName { get; set; }
    public string? ProcessPath { get; set; }
    public int? ProcessId { get; set; }
    public string? WindowTitle { get; set; }
}
