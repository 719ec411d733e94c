namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

public static partial class ApplicationTracker
{
}
