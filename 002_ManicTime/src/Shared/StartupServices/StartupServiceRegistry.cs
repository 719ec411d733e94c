using Autofac;
using ManicTime.Client.ServerClientSettings;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.StartupServices;

public class StartupServiceRegistry(ILifetimeScope scope) : IStartupServiceRegistry
{
    private readonly List<Type> _types = [];
    private readonly List<IStartupService> _started = [];

    public IStartupServiceRegistry Add<T>() where T : IStartupService
    {
        lock (_types) _types.Add(typeof(T));
        return this;
    }

    // No storage service of the web client's own exists yet.
    public IStartupServiceRegistry AddWebClientStorageServices(Func<IStartupServiceRegistry, IStartupServiceRegistry> configure) =>
        configure(this);

    public IStartupServiceRegistry AddWebClientServices() => Add<InitializeServerClientSettingsStartupService>();

    /// <summary>Starts the services in the order added; false when one ended the start (<see cref="StartupServiceStartResult.Stop"/>).</summary>
    public async Task<bool> StartAsync(CancellationToken cancellationToken)
    {
        for (var i = 0; ; i++)
        {
            Type type;
            lock (_types)
            {
                if (i == _types.Count) return true;
                type = _types[i];
            }
            cancellationToken.ThrowIfCancellationRequested();
            var service = (IStartupService)scope.Resolve(type);
            lock (_started) _started.Add(service);
            ApplicationLog.WriteInfo($"Starting {type.Name}");
            if (await service.StartAsync(cancellationToken) == StartupServiceStartResult.Stop)
            {
                ApplicationLog.WriteInfo($"{type.Name} ended the start");
                return false;
            }
        }
    }

    /// <summary>Stops the started services in reverse order; a failing one does not keep the others from stopping.</summary>
    public async Task StopAsync(CancellationToken cancellationToken)
    {
        IStartupService[] started;
        lock (_started)
        {
            started = _started.AsEnumerable().Reverse().ToArray();
            _started.Clear();
        }
        foreach (var service in started)
        {
            ApplicationLog.WriteInfo($"Stopping {service.GetType().Name}");
            try
            {
                await service.StopAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(service.GetType().Name, e);
            }
        }
    }
}
