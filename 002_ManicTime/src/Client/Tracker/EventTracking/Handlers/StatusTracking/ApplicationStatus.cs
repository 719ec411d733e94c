namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;

public enum ApplicationStatus
{
    NonProductive,
    Productive,
}
