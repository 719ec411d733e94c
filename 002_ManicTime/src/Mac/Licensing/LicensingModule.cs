/*
 * Makes the legacy license provider the single shared supplier of legacy license data.
 */
using Autofac;
using ManicTime.Client.Licensing;

namespace ManicTime.Mac.Licensing;

internal class LicensingModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<LegacyLicenseProvider>().As<ILLProvider>().SingleInstance();
    }
}
