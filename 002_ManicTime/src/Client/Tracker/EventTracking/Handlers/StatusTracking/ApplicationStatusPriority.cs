namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;

public enum ApplicationStatusPriority
{
    High,
}
