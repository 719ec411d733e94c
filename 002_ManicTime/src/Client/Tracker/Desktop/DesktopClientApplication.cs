using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.SystemInformation;
using Oblatix.ManicTime.Shared.UiHandlers.Shared.Services;

namespace ManicTime.Client.Tracker.Desktop;

public static class DesktopClientApplication
{
    public const string StatusPath = "/api/status";
    public const string EventsPath = "/api/events";

    /// <summary>A host that listens only on the unix socket (a stale socket file is removed first), with Autofac as container.</summary>
    public static WebApplicationBuilder CreateBuilderWithUnixSocket(string socketPath)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = Paths.ApplicationDir });
        if (File.Exists(socketPath))
            File.Delete(socketPath);
        builder.WebHost.ConfigureKestrel(options => options.ListenUnixSocket(socketPath));
        builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
        // The host's lines go to the application log only (OnServicesConfigured).
        builder.Logging.ClearProviders().AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        return builder;
    }

    public static WebApplication UseDesktopClient(this WebApplication app)
    {
        app.MapGet(StatusPath, () => new
        {
            version = SystemInfo.Current?.ApplicationVersion.ToString(),
            startTime = SystemInfo.Current?.ApplicationStartTime
        });
        app.MapGet(EventsPath, (SseConnectionManager connections, CancellationToken cancellationToken) =>
            TypedResults.ServerSentEvents(connections.ConnectAsync(cancellationToken)));
        foreach (var configurator in app.Services.GetServices<IEndpointConfigurator>())
            configurator.MapEndpoints(app);
        return app;
    }
}
