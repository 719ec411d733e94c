namespace ManicTime.Client.Tracker.Ipc;

public partial interface ISseSender
{
}
