namespace ManicTime.Client.Tracker.Ipc;

public class TrackerStoppingEvent
{
}
