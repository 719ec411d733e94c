using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.ApplicationControlling;

public class ApplicationController(StartupServiceRegistry startupServices) : IApplicationController
{
    private readonly CancellationTokenSource _exiting = new();
    private readonly object _sync = new();
    private Task _exit;

    public event EventHandler Exited;

    public Task<bool> RunAsync(string[] args) => startupServices.StartAsync(_exiting.Token);

    /// <summary>Once only. The app ends as soon as its terminate reply returns, so every caller waits here until the services
    /// have stopped and Exited is raised; the stop runs on the thread pool, so it must not wait for the main thread.</summary>
    public Task ExitAsync()
    {
        lock (_sync) _exit ??= Task.Run(async () =>
        {
            _exiting.Cancel();
            await startupServices.StopAsync(CancellationToken.None).ConfigureAwait(false);
            Exited?.Invoke(this, EventArgs.Empty);
        });
        _exit.Wait();
        return _exit;
    }
}
