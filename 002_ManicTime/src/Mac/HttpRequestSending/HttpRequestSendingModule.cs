/*
 * Registers the platform HTTP handler factory and the IPC listener launcher, each as one shared
 * instance behind its interface.
 */
using Autofac;
using ManicTime.Client.Tracker.Ipc;
using Oblatix.ManicTime.Shared.Http.HttpRequestSending;

namespace ManicTime.Mac.HttpRequestSending;

public class HttpRequestSendingModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<MacHttpMessageHandlerFactory>()
            .As<Oblatix.ManicTime.Shared.Http.HttpRequestSending.IHttpMessageHandlerFactory>()
            .SingleInstance();
        builder.RegisterType<MacIpcListenerProcessLauncher>().As<IIpcListenerProcessLauncher>().SingleInstance();
    }
}
