using Microsoft.AspNetCore.Routing;

namespace ManicTime.Client.Tracker.Desktop;

/// <summary>Maps endpoints on the tracker's unix socket; register one in a core Autofac module and UseDesktopClient maps it.</summary>
public interface IEndpointConfigurator
{
    void MapEndpoints(IEndpointRouteBuilder endpoints);
}
