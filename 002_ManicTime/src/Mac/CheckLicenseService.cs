/*
 * Opens the configuration wizard whenever the license window publisher emits an event. The
 * subscription is made in StartAsync and disposed in StopAsync. Each event's configuration
 * requirement, open reason and license status are passed straight to the wizard controller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Licensing.LicenseWindowPublishing;
using ManicTime.Client.Settings;
using ManicTime.Mac.ConfigurationWizard;

namespace ManicTime.Mac;

internal class CheckLicenseService: IStartupService
{
    private readonly LicenseWindowPublisherService _licenseWindowPublisherService;
    private readonly ConfigurationWizardWindowController _configurationWizardWindowController;
    private readonly IGlobalAppSettingsSnapshot _snapshot;
    private IDisposable _licenseWindowEventSubscription;

    public CheckLicenseService(
        LicenseWindowPublisherService licenseWindowPublisherService,
        ConfigurationWizardWindowController configurationWizardWindowController,
        IGlobalAppSettingsSnapshot snapshot)
    {
        _licenseWindowPublisherService = licenseWindowPublisherService;
        _configurationWizardWindowController = configurationWizardWindowController;
        _snapshot = snapshot;
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        // The subscription handle is kept so that StopAsync can end it.
        _licenseWindowEventSubscription = _licenseWindowPublisherService.Observe().SafeSubscribe(OnLicenseWindowEvent);
        return Task.FromResult(StartupServiceStartResult.Success);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        // The null-conditional covers StopAsync running without a prior StartAsync.
        _licenseWindowEventSubscription?.Dispose();
        return Task.FromResult(true);
    }

    private void OnLicenseWindowEvent(ShowLicenseWindowEvent licenseWindowEvent)
    {
        // Events are dropped when null, while the wizard controller is shutting down, or when the
        // tray icon is hidden.
        if (licenseWindowEvent == null || _configurationWizardWindowController.IsShuttingDown || !_snapshot.GetPrivacyAndNotificationsShowTrayIcon())
        {
            return;
        }

        try
        {
            _configurationWizardWindowController.ShowWindow(licenseWindowEvent.RequireConfiguration, licenseWindowEvent.OpenReason, licenseWindowEvent.LicenseStatus);
        }
        catch (Exception exception)
        {
            ApplicationLog.WriteError(exception);
            // The error is rethrown after logging, so it still reaches whatever SafeSubscribe does
            // with handler exceptions.
            throw;
        }
    }
}
