using ManicTime.Mac.AppSettings;
using Oblatix.ManicTime.Shared.AppSettings;
using Xunit;

namespace ManicTime.Tests;

/// <summary>The settings as AppDelegate joins them: defaults, release date, deployment file, user file.</summary>
public sealed class SettingsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("mt-settings-").FullName;

    private string DataDir => Path.Combine(_dir, "data");

    public void Dispose() => Directory.Delete(_dir, true);

    private GlobalAppSettings Load(string deployment)
    {
        // Load may run twice in one test; each call rewrites the deployment file with the text
        // given.
        var deploymentFile = Path.Combine(_dir, "ManicTimeTrackerSettings.json");
        File.WriteAllText(deploymentFile, deployment);
        var appSettings = new GlobalAppSettings();
        // Sources are added in layering order: defaults, then the web client source with its
        // forbidden release date, then the deployment file.
        appSettings.SetMacClientDefaults();
        appSettings.AddWebClientSources(() => "{\"application\":{\"_releaseDateAllowOverride\":\"forbid\",\"releaseDate\":\"2026-10-01\"}}");
        appSettings.AddReadOnlySource(new FileSettingsSource(deploymentFile, false, true));
        return appSettings;
    }

    private string Deployment(string rest = "") =>
        "{\"paths\":{\"dataDir\":" + Newtonsoft.Json.JsonConvert.ToString(DataDir) + "}" + rest + "}";

    private static async Task UpdateAsync(GlobalAppSettings appSettings, Action<IGlobalAppSettingsUpdater> change)
    {
        using var updater = await appSettings.GetUpdaterAsync();
        change(updater);
        await updater.CommitAsync();
    }

    [Fact]
    public async Task ForbiddenKeyKeepsDeploymentValue()
    {
        var appSettings = Load(Deployment(",\"screenshots\":{\"_enabledAllowOverride\":\"forbid\",\"enabled\":true}"));
        // Updating a forbidden key is not an error; the deployment value stays.
        await UpdateAsync(appSettings, u => u.Update("screenshots.enabled", false));

        var snapshot = appSettings.GetSnapshot();
        Assert.True(snapshot.Get<bool>("screenshots.enabled"));
        Assert.False(snapshot.CanUpdate("screenshots.enabled"));
        // A key with no forbid stays updatable.
        Assert.True(snapshot.CanUpdate("automaticVersionCheck.enabled"));
    }

    [Fact]
    public async Task UpdateCommitsToUserFile()
    {
        var appSettings = Load(Deployment());
        await UpdateAsync(appSettings, u => u.Update("errorReports.email", "a@b.c"));

        Assert.Equal("a@b.c", appSettings.GetSnapshot().Get("errorReports.email"));
        // A fresh load reads the same data directory, so this proves the value reached the user
        // file.
        Assert.Equal("a@b.c", Load(Deployment()).GetSnapshot().Get("errorReports.email"));
        Assert.True(File.Exists(Path.Combine(DataDir, GlobalAppSettings.UserSettingsFileName)));
    }

    [Fact]
    public async Task DeleteRemovesKey()
    {
        var appSettings = Load(Deployment());
        await UpdateAsync(appSettings, u => u.Update("tracking.showAwayView", false));
        // After the delete there is no value at all, which shows this key has no default in the
        // Mac client defaults.
        await UpdateAsync(appSettings, u => u.Delete("tracking.showAwayView"));

        Assert.Null(appSettings.GetSnapshot().Get<bool?>("tracking.showAwayView"));
    }

    /// <summary>Issue 11: an empty object (what a legacy upgrade leaves) hides no default below it.</summary>
    [Fact]
    public void EmptyObjectKeepsTheDefaultsBelowIt()
    {
        Directory.CreateDirectory(DataDir);
        // The user file is written before Load; its empty "tracking" object must not shadow the
        // default of 5.
        File.WriteAllText(Path.Combine(DataDir, GlobalAppSettings.UserSettingsFileName), "{\"tracking\":{}}");

        Assert.Equal(5, Load(Deployment()).GetSnapshot().Get<int>(GlobalAppSettingsExtensions.AwayWhenInactiveForKey));
    }

    /// <summary>The server's client settings lie above the deployment file and below the user's own; a forbid keeps its value.</summary>
    [Fact]
    public async Task ServerClientSettingsLieBetweenDeploymentAndUser()
    {
        // The deployment forbids email "d" and sets away to 3. The server's "s" email loses to
        // that forbid, its 17 beats the 3, and its forbidden enabled=false beats the user's true.
        // The user's url "u" beats the server's "s".
        var appSettings = Load(Deployment(",\"errorReports\":{\"_emailAllowOverride\":\"forbid\",\"email\":\"d\"},\"tracking\":{\"awayWhenInactiveFor\":3}"));
        await UpdateAsync(appSettings, u => u.Update(GlobalAppSettings.ServerClientSettingsKey,
            new { errorReports = new { email = "s" }, tracking = new { awayWhenInactiveFor = 17 }, automaticVersionCheck = new { _enabledAllowOverride = "forbid", enabled = false, url = "s" } }));
        await UpdateAsync(appSettings, u =>
        {
            u.Update(GlobalAppSettingsExtensions.AutomaticVersionCheckEnabledKey, true);
            u.Update("automaticVersionCheck.url", "u");
        });

        var snapshot = appSettings.GetSnapshot();
        Assert.Equal("d", snapshot.Get("errorReports.email"));
        Assert.Equal(17, snapshot.Get<int>(GlobalAppSettingsExtensions.AwayWhenInactiveForKey));
        Assert.False(snapshot.Get<bool>(GlobalAppSettingsExtensions.AutomaticVersionCheckEnabledKey));
        Assert.False(snapshot.CanUpdate(GlobalAppSettingsExtensions.AutomaticVersionCheckEnabledKey));
        Assert.Equal("u", snapshot.Get("automaticVersionCheck.url"));
    }

    [Fact]
    public void DeploymentFileThatDoesNotParseFailsToLoad()
    {
        // The JSON is cut short; ThrowsAny also accepts derived types such as JsonReaderException.
        Assert.ThrowsAny<Newtonsoft.Json.JsonException>(() => Load("{\"paths\": "));
    }
}
