namespace ManicTime.Client.Tracker.Ipc;

public partial interface IIpcListenerProcessLauncher
{
}
