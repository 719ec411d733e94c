namespace ManicTime.Client.Tracker.Ipc;

public interface IIpcListenerProcessLauncher
{
    Task LaunchAsync(CancellationToken cancellationToken = default);
}
