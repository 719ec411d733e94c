using Autofac;
using ManicTime.Client.Away.SuspendAwayNotification;
using ManicTime.Client.Tracker.VersionCheck;
using Oblatix.ManicTime.Shared.ErrorReports;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Store;

namespace ManicTime.Client.ErrorCodeHandling;

/// <summary>The core services of the popup and its small windows.</summary>
public class PopupModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<VersionChecker>().SingleInstance();
        builder.RegisterType<ErrorCodeResourceCache>().SingleInstance();
        // The only registration here without SingleInstance, so each resolve creates a new
        // ErrorReportService.
        builder.RegisterType<ErrorReportService>();
        builder.RegisterType<SuspendAwayNotificationService>().SingleInstance();
        builder.RegisterType<ScreenshotStore>().SingleInstance();
    }
}
