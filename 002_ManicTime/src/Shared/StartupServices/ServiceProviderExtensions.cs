namespace Oblatix.ManicTime.Shared.StartupServices;

public static class ServiceProviderExtensions
{
    /// <summary>Runs once the container is built, before any service is resolved.</summary>
    public static void OnServicesConfigured(this IServiceProvider services) => throw new NotImplementedException("issue 3");
}
