using Microsoft.Extensions.DependencyInjection;

namespace ManicTime;

public interface IServiceConfigurator
{
    /// <summary>
    /// Adds registrations to the Microsoft DI collection it is given.
    /// </summary>
    void ConfigureServices(IServiceCollection services);
}
