/*
 * Registers the macOS settings initializer as the single shared IServerClientSettingsInitializer.
 */
using Autofac;
using ManicTime.Client.ServerClientSettings;

namespace ManicTime.Mac.ServerClientSettings;

internal class ServerClientSettingsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<MacServerClientSettingsInitializer>()
            .As<IServerClientSettingsInitializer>()
            .SingleInstance();
    }
}
