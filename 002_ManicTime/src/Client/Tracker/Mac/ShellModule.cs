/*
 * Autofac module that registers the Mac shell's views, controllers and services. View controllers
 * are ExternallyOwned, so the container never disposes them. ErrorService and WindowManager are
 * shared singletons.
 */
using System;
using AppKit;
using Autofac;
using ManicTime.Client.Licensing;
using ManicTime.Client.Tracker.Mac.Migration;
using ManicTime.Mac;
using ManicTime.Mac.AssistiveView;
using ManicTime.Mac.SendErrorView;
using Module = Autofac.Module;

namespace ManicTime.Client.Tracker.Mac
{
    public class ShellModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<SendErrorViewController>().ExternallyOwned();

            builder.RegisterType<NiceErrorViewController>().ExternallyOwned();

            builder.RegisterType<ErrorService>().SingleInstance();

            builder.RegisterType<ActivityReader>();

            builder.RegisterType<SharedComponent>();

            builder.RegisterType<LicenseProvider>().As<ILicenseProvider>();

            builder.RegisterType<MainMenuPopupController>().ExternallyOwned();

            builder.RegisterType<SendNowViewController>().ExternallyOwned();

            builder.RegisterType<ConfigureServerViewController>().ExternallyOwned();

            builder.RegisterType<WindowManager>().SingleInstance();

            RegisterController<PreferencesViewController>(builder);

            RegisterController<ExportDataViewController>(builder);

            RegisterController<AboutViewController>(builder);

            RegisterController<ConsoleViewController>(builder);

            RegisterController<AssistiveViewController>(builder);
        }

        /// <summary>
        /// Each call also adds one more Func&lt;NSWindowController&gt; registration, so the five
        /// controllers give five factories under that same service type.
        /// </summary>
        private void RegisterController<T>(ContainerBuilder builder)
        {
            builder.RegisterType<T>().ExternallyOwned();

            builder.Register(b =>
                {
                    // The context passed into Register is only valid during that callback, so a
                    // lasting IComponentContext is resolved and captured instead.
                    IComponentContext cc = b.Resolve<IComponentContext>();

                    // Every invocation resolves a new T, because T is registered without
                    // SingleInstance.
                    return new Func<T>(() => cc.Resolve<T>());
                })
                .As<Func<NSWindowController>>()
                .SingleInstance();
        }
    }
}
