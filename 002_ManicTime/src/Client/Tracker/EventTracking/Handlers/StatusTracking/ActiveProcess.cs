namespace ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;

public partial class ActiveProcess
{
}
