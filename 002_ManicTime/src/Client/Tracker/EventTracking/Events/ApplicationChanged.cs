namespace ManicTime.Client.Tracker.EventTracking.Events;

public partial class ApplicationChanged
{
}
