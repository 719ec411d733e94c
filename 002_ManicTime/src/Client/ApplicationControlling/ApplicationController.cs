using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.ApplicationControlling;

public class ApplicationController(StartupServiceRegistry startupServices) : IApplicationController
{
    private static readonly TimeSpan ExitWait = TimeSpan.FromSeconds(5);
    private readonly CancellationTokenSource _exiting = new();
    private readonly object _sync = new();
    private Task _exit;

    public event EventHandler Exited;

    public Task<bool> RunAsync(string[] args) => startupServices.StartAsync(_exiting.Token);

    /// <summary>Once only. The app ends as soon as its terminate reply returns, so the caller waits here until the services have
    /// stopped and Exited is raised; the stop runs on the thread pool, and a stop that needs the (waiting) main thread is given
    /// it back after ExitWait.</summary>
    public Task ExitAsync()
    {
        lock (_sync) _exit ??= Task.Run(async () =>
        {
            _exiting.Cancel();
            await startupServices.StopAsync(CancellationToken.None).ConfigureAwait(false);
            Exited?.Invoke(this, EventArgs.Empty);
        });
        _exit.Wait(ExitWait);
        return _exit;
    }
}
