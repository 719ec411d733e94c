using Autofac;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.ServerClientSettings;
using ManicTime.Client.ServerStatus;
using ManicTime.Client.Tracker.Synchronization;

namespace ManicTime.Client.ServerCommunication;

/// <summary>The server client: connection, client settings, sync and its status.</summary>
public class ServerCommunicationModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ServerConnection>().SingleInstance();
        // Per resolve; it holds only the shared ServerConnection.
        builder.RegisterType<TestServerConnection>();
        builder.RegisterType<ServerClientSettingsService>().SingleInstance();
        // A single instance, so sign-in types learned from a refusal stay visible to later steps.
        builder.RegisterType<ServerUnauthorizedAuthenticationTypesCache>().SingleInstance();
        builder.RegisterType<ServerStatusCache>().SingleInstance();
        builder.RegisterType<ServerCompleteSynchronizationService>().As<IServerCompleteSynchronizationService>().SingleInstance();
    }
}
