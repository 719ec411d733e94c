/*
 * Registers the wizard's window controller as one shared instance and the shell view controller as
 * externally owned, so the container never disposes it. It also registers a browser launcher that
 * opens URLs through NSWorkspace.
 */
using AppKit;
using Autofac;
using Foundation;
using Oblatix.ManicTime.Shared;
using ManicTime.Client.ConfigurationWizard;

namespace ManicTime.Mac.ConfigurationWizard;

public class ConfigurationWizardModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<ConfigurationWizardWindowController>().SingleInstance();
        builder.RegisterType<ConfigurationWizardShellViewController>().ExternallyOwned();
        builder.Register(_ => new UrlBrowserLauncher(url => NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url)))).As<IBrowserLauncher>().SingleInstance();
    }
}
