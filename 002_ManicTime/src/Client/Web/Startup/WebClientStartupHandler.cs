using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Web.Startup;

public static class WebClientStartupHandler
{
    /// <summary>The services needed before the web host is built (e.g. the file logger); the caller disposes them.</summary>
    public static ServiceProvider OnAppSettingsInitialized(GlobalAppSettings appSettings) => throw new NotImplementedException("issue 3");
}
