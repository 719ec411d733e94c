namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;

public class ActiveProcess
{
    public string? ProcessPath { get; set; }
    public int? ProcessId { get; set; }
}
