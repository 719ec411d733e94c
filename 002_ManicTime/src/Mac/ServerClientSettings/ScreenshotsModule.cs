/*
 * Registers ScreenshotPermissionService with Autofac as a single instance, so every resolution
 * from the container shares one object.
 */
using Autofac;
using ManicTime.Mac.Screenshots;

namespace ManicTime.Mac.ServerClientSettings;

internal class ScreenshotsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ScreenshotPermissionService>()
            .SingleInstance();
    }
}
