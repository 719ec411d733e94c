using Autofac;
using ManicTime.Client.Tracker.Mac;

namespace ManicTime.Mac.AssistiveView;

/// <summary>The start-up services of the popup's windows: launch at login, screen capture and accessibility checks.</summary>
internal class PopupWindowsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<AutoStartupService>().SingleInstance();
        builder.RegisterType<CheckScreenshotPermissionsStartupService>().SingleInstance();
        builder.RegisterType<CheckAssistiveAccessService>().SingleInstance();
    }
}
