using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;

namespace ManicTime.Client.Web.Startup;

public static class WebClientStartupHandler
{
    public const string LogFileName = "ManicTime.log";

    /// <summary>The services needed before the web host is built (e.g. the file logger); the caller disposes them.</summary>
    public static ServiceProvider OnAppSettingsInitialized(GlobalAppSettings appSettings)
    {
        var fileLoggerWriter = new FileLoggerWriter(Path.Combine(appSettings.GetSnapshot().DataDir(), "Logs", LogFileName));
        ApplicationLog.AddWriter(fileLoggerWriter.Write);
        return new ServiceCollection().AddSingleton(fileLoggerWriter).BuildServiceProvider();
    }
}
