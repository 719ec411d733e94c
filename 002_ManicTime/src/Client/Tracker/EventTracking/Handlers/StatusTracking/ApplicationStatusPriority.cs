namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;

public enum ApplicationStatusPriority
{
    Low,
    Normal,
    High,
}
