/*
 * Starts the bundled client app as a separate process, passing it the domain socket to connect on
 * and a profile folder under the data directory. It returns a completed task without waiting for
 * the process.
 */
using System.Diagnostics;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Ipc;
using ManicTime.Client.Tracker.Ipc;
using Microsoft.Extensions.Logging;

namespace ManicTime.Mac.HttpRequestSending;

public class MacIpcListenerProcessLauncher(
    ILogger<MacIpcListenerProcessLauncher> logger,
    GlobalAppSettings globalAppSettings) : IIpcListenerProcessLauncher
{
    public Task LaunchAsync(CancellationToken cancellationToken = default)
    {
        var webUiSocketFilePath = IpcDomainSocketsPath.GetDefault();
        
        var electronProfilePath = Path.Combine(globalAppSettings.GetSnapshot().DataDir(), "Electron");
        logger.LogInformation("Opening ManicTimeWebUi on socket {SocketPath}", webUiSocketFilePath);
        // The path goes up from the application directory into a sibling Applications folder, then
        // down into the app bundle's MacOS executable. The leading "." is passed as the first
        // argument.
        Process.Start(Path.GetFullPath(Path.Combine(Paths.ApplicationDir, "..", "Applications", "ManicTimeClient.app", "Contents", "MacOS", "ManicTimeClient")),
            $". --channel=\"{webUiSocketFilePath}\" --profile-dir=\"{electronProfilePath}\"");
        return Task.CompletedTask;
    }
}
