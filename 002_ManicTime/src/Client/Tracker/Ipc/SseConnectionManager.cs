namespace ManicTime.Client.Tracker.Ipc;

public partial class SseConnectionManager
{
}
