using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.LicenseWindowPublishing;

namespace ManicTime.Mac.ConfigurationWizard;

/// <summary>Shows the wizard's shell window (one at a time) in the mode asked for.</summary>
public class ConfigurationWizardWindowController(
    Func<ConfigurationWizardShellViewController> shellFactory,
    IObserver<LicenseWindowClosedEvent> licenseWindowClosedObserver)
{
    private ConfigurationWizardShellViewController _shell;

    /// <summary>Set when the user leaves the wizard by shutting the app down.</summary>
    public bool IsShuttingDown { get; private set; }

    /// <summary>On the main thread, later when called from another: a wizard already open is brought to the front.</summary>
    public void ShowWindow(ConfigurationMode configurationMode, ConfigurationOpenReason openReason, LicenseStatus licenseStatus, NSObject sender = null)
        => NSApplication.SharedApplication.BeginInvokeOnMainThread(() =>
        {
            if (_shell == null)
            {
                var shell = _shell = shellFactory();
                // The mode is set before the window loads: loading it starts the first step.
                shell.Initialize(configurationMode, openReason);
                shell.Window.Delegate = new WindowDelegate(() => shell.OnDeleteEvent(value => IsShuttingDown = value));
                shell.Window.WillClose += (_, _) =>
                {
                    _shell = null;
                    licenseWindowClosedObserver.OnNext(new LicenseWindowClosedEvent());
                };
            }

            WindowHelper.OpenTopWindow(_shell, sender);
        });

    /// <summary>Asks the shell whether the window may close (the user's close goes through the wizard's steps).</summary>
    private sealed class WindowDelegate(Func<bool> windowShouldClose) : NSObject
    {
        [Export("windowShouldClose:")]
        public bool WindowShouldClose(NSObject sender) => windowShouldClose();
    }
}
