namespace Oblatix.ManicTime.Shared.StartupServices;

/// <summary>Start-up services in registration order: started in that order, stopped in reverse on exit.</summary>
public interface IStartupServiceRegistry
{
    IStartupServiceRegistry Add<T>() where T : IStartupService;

    /// <summary>Adds the storage services, then what configure adds right after them.</summary>
    IStartupServiceRegistry AddWebClientStorageServices(Func<IStartupServiceRegistry, IStartupServiceRegistry> configure);

    IStartupServiceRegistry AddWebClientServices();
}
