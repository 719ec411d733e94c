using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Autofac.Features.ResolveAnything;
using ManicTime.Client.ApplicationControlling;
using ManicTime.Client.Web.Tray;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.UiHandlers.Shared.Services;

namespace ManicTime.Client.Web;

public static class WebClientContainerBuilderExtensions
{
    /// <summary>The core services, every Autofac module of the core, and what the plug-ins' (Plugins.*.dll beside the app)
    /// <see cref="IServiceConfigurator"/>s add. Called while the host is built, on the main thread.</summary>
    public static ContainerBuilder RegisterWebClient(this ContainerBuilder builder, GlobalAppSettings appSettings, FileLoggerWriter fileLoggerWriter)
    {
        var mainThreadContext = SynchronizationContext.Current;
        builder.Register(_ => mainThreadContext).As<SynchronizationContext>();
        builder.RegisterInstance(appSettings);
        builder.Register(c => c.Resolve<GlobalAppSettings>().GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
        builder.RegisterInstance(fileLoggerWriter);
        builder.RegisterType<StartupServiceRegistry>().AsSelf().As<IStartupServiceRegistry>().SingleInstance();
        builder.RegisterType<ApplicationController>().As<IApplicationController>().SingleInstance();
        builder.RegisterType<TrayIconService>().SingleInstance();
        builder.RegisterType<SseConnectionManager>().AsSelf().As<ISseSender>().SingleInstance();
        // One hub per event type, seen as both faces; one service per open generic registration (Autofac 9.3.3 fails on two).
        builder.RegisterGeneric(typeof(EventHub<>)).SingleInstance();
        builder.RegisterGeneric((c, t) => c.Resolve(typeof(EventHub<>).MakeGenericType(t))).As(typeof(IObservable<>));
        builder.RegisterGeneric((c, t) => c.Resolve(typeof(EventHub<>).MakeGenericType(t))).As(typeof(IObserver<>));
        // Start-up services are created by the registry as it starts them.
        builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource(a => typeof(IStartupService).IsAssignableFrom(a)));
        builder.RegisterAssemblyModules(typeof(WebClientContainerBuilderExtensions).Assembly);

        var pluginServices = new ServiceCollection();
        foreach (var file in Directory.GetFiles(Paths.ApplicationDir, "Plugins.*.dll"))
        foreach (var type in Assembly.LoadFrom(file).GetExportedTypes())
            if (typeof(IServiceConfigurator).IsAssignableFrom(type) && type is { IsAbstract: false, IsInterface: false })
                ((IServiceConfigurator)Activator.CreateInstance(type)!).ConfigureServices(pluginServices);
        if (pluginServices.Count > 0)
            builder.Populate(pluginServices);
        return builder;
    }
}
