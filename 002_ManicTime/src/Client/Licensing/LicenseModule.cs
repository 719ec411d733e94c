using System.Reactive.Subjects;
using Autofac;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.Licensing.Cloud.Settings;
using ManicTime.Client.Licensing.LicenseWindowPublishing;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using Oblatix.ManicTime.Shared.ObservableClocks;

namespace ManicTime.Client.Licensing;

/// <summary>The licensing core and the wizard's core services.</summary>
public class LicenseModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<LicenseProvider>().As<ILicenseProvider>().As<ILR>().As<ILU>().As<IObservableLicenseStatus>().SingleInstance();
        builder.RegisterType<LicenseWindowPublisherService>().SingleInstance();
        builder.RegisterInstance(new Subject<LicenseWindowClosedEvent>())
            .As<IObservable<LicenseWindowClosedEvent>>().As<IObserver<LicenseWindowClosedEvent>>();
        builder.RegisterType<ConfigurationService>();
        builder.RegisterType<ConfigurationWizardController>().SingleInstance();
        builder.RegisterType<CloudLicenseService>().SingleInstance();
        builder.RegisterType<CloudClient>().SingleInstance();
        builder.RegisterType<TestServerConnection>();
    }
}
