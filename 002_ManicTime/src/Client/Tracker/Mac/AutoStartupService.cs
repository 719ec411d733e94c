/*
 * Keeps a per-user launchd agent plist under ~/Library/LaunchAgents that starts this app's
 * executable at login. The plist file name comes from the last segment of the configured data
 * directory. At startup a missing plist is created with RunAtLoad on. A plist that exists and
 * parses gets the DOTNET_EnableDiagnostics=0 environment entry written back, unless that entry
 * already reads "0". SetRunAtLoad rewrites the whole file and GetRunAtLoad reads the flag back,
 * while StopAsync does nothing.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using Foundation;

namespace ManicTime.Client.Tracker.Mac;

public class AutoStartupService : IStartupService
{
    /// <summary>
    /// Set once in the constructor; it is the only varying part of both the agent label and the
    /// plist file name.
    /// </summary>
    private string _lastPathPart;

    private string GetLaunchAgentFilePath()
    {
        // With the fallback data dir this gives "com.manictime-debug.mac.start.plist".
        string agentName = "com." + _lastPathPart + ".mac.start.plist";

        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "Library", "LaunchAgents", agentName);
    }


    public AutoStartupService(GlobalAppSettings globalAppSettings)
    {
        string dataDir = globalAppSettings.GetSnapshot().Get("paths.dataDir") ?? "manictime-debug";
        // Trimming first stops a trailing separator from making GetFileName return an empty
        // string: "/a/b/" becomes "/a/b", giving "b".
        _lastPathPart = Path.GetFileName(dataDir.TrimEnd(Path.DirectorySeparatorChar));
    }


    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        string path = GetLaunchAgentFilePath();

        // On first run there is no plist, so launch at login is switched on by default.
        if (!File.Exists(path))
        {
            SetRunAtLoad(true);
            return Task.FromResult(StartupServiceStartResult.Default);
        }

        NSMutableDictionary root = NSMutableDictionary.FromFile(path);

        // A file that does not load as a dictionary gives null and is left as it is.
        if (root != null && !IsDiagnosticsDisabled(root))
        {
            // This replaces the whole EnvironmentVariables dictionary, so any other variables
            // already in it are dropped.
            root.SetValueForKey(CreateEnvironment(), new NSString("EnvironmentVariables"));
            SavePList(root, path);
        }

        return Task.FromResult(StartupServiceStartResult.Default);
    }


    public Task StopAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult(true);
    }

    /// <summary>
    /// Builds the plist from scratch on every call, so keys not set here are lost; passing false
    /// still writes the file, with RunAtLoad false.
    /// </summary>
    public void SetRunAtLoad(bool runAtLoad)
    {
        NSMutableDictionary root = new NSMutableDictionary();
        // The label is the file name without ".plist", for example
        // "com.manictime-debug.mac.start".
        root.SetValueForKey(NSObject.FromObject(Path.GetFileName(GetLaunchAgentFilePath()).Replace(".plist", "")), new NSString("Label"));

        NSArray arguments =
            NSArray.FromNSObjects(new NSString(NSBundle.MainBundle.ExecutablePath));
        root.SetValueForKey(arguments, new NSString("ProgramArguments"));

        root.SetValueForKey(NSObject.FromObject(runAtLoad), new NSString("RunAtLoad"));

        // KeepAlive with Crashed true makes launchd restart the process only after it exits by
        // crashing.
        NSDictionary dictionary = NSDictionary.FromObjectAndKey(NSObject.FromObject(true), new NSString("Crashed"));
        root.SetValueForKey(dictionary, new NSString("KeepAlive"));
        root.SetValueForKey(CreateEnvironment(), new NSString("EnvironmentVariables"));

        string path = GetLaunchAgentFilePath();
        SavePList(root, path);
    }

    public bool GetRunAtLoad()
    {
        if (!File.Exists(GetLaunchAgentFilePath()))
        {
            return false;
        }

        NSMutableDictionary root = NSMutableDictionary.FromFile(GetLaunchAgentFilePath());
        if (root != null && root.TryGetValue(new NSString("RunAtLoad"), out NSObject value))
        {
            // The flag is read back as a number, so false prints as "0" and anything else counts
            // as true.
            return value.ToString() != "0";
        }

        return false;
    }

    private static NSDictionary CreateEnvironment()
    {
        return NSDictionary.FromObjectAndKey(new NSString("0"), new NSString("DOTNET_EnableDiagnostics"));
    }

    private static bool IsDiagnosticsDisabled(NSDictionary root)
    {
        if (root["EnvironmentVariables"] is NSDictionary environment)
        {
            // A missing key gives null, which compares unequal to "0".
            return environment["DOTNET_EnableDiagnostics"]?.ToString() == "0";
        }
        return false;
    }

    private static void SavePList(NSDictionary root, string path)
    {
        // On a serialization error the error is logged and nothing is written.
        var data = NSPropertyListSerialization.DataWithPropertyList(root, NSPropertyListFormat.Xml, out NSError error);
        if (error != null)
        {
            ApplicationLog.WriteInfo(error.ToString());
            return;
        }

        // LaunchAgents may not exist yet for this user.
        if (!Directory.Exists(Path.GetDirectoryName(path)))
            Directory.CreateDirectory(Path.GetDirectoryName(path));

        data.Save(path, true, out error);
        if (error != null)
        {
            ApplicationLog.WriteInfo(error.ToString());
        }
    }
}
