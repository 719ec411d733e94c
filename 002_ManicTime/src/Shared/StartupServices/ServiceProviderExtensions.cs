using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.StartupServices;

public static class ServiceProviderExtensions
{
    /// <summary>Runs once the container is built, before any service is resolved: the container's loggers write to the application log.</summary>
    public static void OnServicesConfigured(this IServiceProvider services) =>
        services.GetRequiredService<ILoggerFactory>().AddProvider(new ApplicationLogLoggerProvider());
}
