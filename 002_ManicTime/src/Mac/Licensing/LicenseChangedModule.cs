using System.Reactive.Linq;
using Autofac;
using ManicTime.Client.Licensing;

namespace ManicTime.Mac.Licensing;

/// <summary>The license-changed event of the app: one after each change of the stored license.</summary>
internal class LicenseChangedModule : Module
{
    protected override void Load(ContainerBuilder builder) =>
        builder.Register(c => c.Resolve<ILicenseProvider>().Changes.Select(_ => new LicenseChangedEvent()))
            .As<IObservable<LicenseChangedEvent>>().SingleInstance();
}
