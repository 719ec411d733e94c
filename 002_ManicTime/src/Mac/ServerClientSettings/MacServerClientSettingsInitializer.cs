/*
 * Loads client settings from the server at startup, racing the fetch against a five-second timer.
 * A 401 from the server opens the configuration wizard and waits until the license window reports
 * closed, then checks whether settings were saved. The serverSettingsForced flag decides whether a
 * timeout, a failure or missing settings turns the result false; in the other cases the method
 * returns true.
 */
using System.Net.Http.Headers;
using System.Reactive.Linq;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Http;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ConfigurationState = ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.LicenseWindowPublishing;
using ManicTime.Client.ServerClientSettings;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.ServerCommunication.V3;
using ManicTime.Mac.ConfigurationWizard;
using Microsoft.Extensions.Logging;

namespace ManicTime.Mac.ServerClientSettings;

internal class MacServerClientSettingsInitializer(
    GlobalAppSettings appSettings,
    ILogger<InitializeServerClientSettingsStartupService> logger,
    ServerClientSettingsService serverClientSettingsService,
    ConfigurationWizardWindowController configurationWizardWindowController,
    IObservable<LicenseWindowClosedEvent> licenseWindowClosedObservable,
    ServerUnauthorizedAuthenticationTypesCache serverUnauthorizedAuthenticationTypesCache)
    : IServerClientSettingsInitializer
{
    public async Task<bool> InitializeServerClientSettingsAsync(bool serverSettingsForced,
        CancellationToken cancellationToken)
    {
        // The fetch is not stopped when the timer wins, so it can keep running and still save
        // settings afterwards.
        var task = GetSettingsAndSave(cancellationToken);
        var completedTask =
            await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(5), cancellationToken));

        // Cancelling the token cancels the delay. A cancelled winner, whichever task it is, gives
        // false even when settings are not forced.
        if (completedTask.IsCanceled)
        {
            ConsoleWriter.Error("Failed to initialize Client settings from server.");
            return false;
        }

        // Exception is set only for a faulted fetch. A 401 takes the wizard path and skips the
        // forced check below.
        if (completedTask == task && task.Exception != null)
        {
            var baseException = task.Exception.GetBaseException(); 
            if (baseException is HttpStatusCodeException { StatusCode: System.Net.HttpStatusCode.Unauthorized } e)
            {
                // Records the authentication schemes named in the 401 response headers in the
                // shared cache.
                serverUnauthorizedAuthenticationTypesCache.UpdateAuthenticationTypes(e.Headers
                    .GetAuthenticationTypes());

                using var closedEvent = new ManualResetEvent(false);
                // The subscription is made before ShowWindow, so a close raised right after the
                // window opens still sets the event.
                using var subscription = licenseWindowClosedObservable.Subscribe(_ =>
                {
                    closedEvent.SafeSet();
                });
                configurationWizardWindowController.ShowWindow(
                    ConfigurationState.ConfigurationMode.Normal,
                    ConfigurationState.ConfigurationOpenReason.LicenseWindowClosed,
                    LicenseStatus.LicenseRequired);
                // There is no timeout here: only the license window closing or the token
                // cancelling ends this wait.
                await closedEvent.WaitOneAsync(Timeout.InfiniteTimeSpan, cancellationToken)
                    .ConfigureAwait(false);
                
                var hasServerClientSettings = appSettings.GetSnapshot().Get("serverClientSettings") != null;
                if (!hasServerClientSettings)
                {
                    ConsoleWriter.Error("Failed to initialize Client settings from server.");
                }

                // For example, forced with the wizard closed before settings were saved gives
                // false, while unforced gives true either way.
                return !serverSettingsForced || hasServerClientSettings;
            }
        }

        // Reached on timeout, on a non-401 failure, or on success. For example, forced with the
        // timer winning gives false, while an unforced caller gets true even after a failure.
        if (serverSettingsForced && (completedTask != task || completedTask.IsFaulted))
        {
            ConsoleWriter.Error("Failed to initialize Client settings from server.");
            return false;
        }

        return true;
    }

    private async Task GetSettingsAndSave(CancellationToken cancellationToken)
    {
        try
        {
            await serverClientSettingsService.UpdateClientSettings(
                cancellationToken: cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            // Logs the error, then rethrows so the fault reaches task.Exception for the caller's
            // 401 check.
            logger.LogError(e, null);
            throw;
        }
    }
}
