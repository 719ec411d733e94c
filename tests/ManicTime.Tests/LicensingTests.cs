using System.Security.Cryptography;
using System.Text;
using ManicTime.Client.Licensing;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;
using Xunit;

namespace ManicTime.Tests;

/// <summary>The license rules through the license provider, on a data folder of its own.</summary>
public sealed class LicensingTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("mt-license-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private sealed class Legacy(string path) : ILLProvider
    {
        public (byte[], string, string) GetLLData() => ("legacy"u8.ToArray(), path, path + ".fallback");
    }

    private LicenseProvider Provider(ILLProvider legacy = null)
    {
        var appSettings = new GlobalAppSettings();
        appSettings.Defaults = appSettings.Defaults.Update(GlobalAppSettingsExtensions.DataDirKey, _dir);
        appSettings.AddWebClientSources(() => "{\"application\":{\"_releaseDateAllowOverride\":\"forbid\",\"releaseDate\":\"2026-10-01\"}}");
        return new LicenseProvider(appSettings, legacy);
    }

    [Fact]
    public void KeyIsRefusedAndNothingStored()
    {
        var provider = Provider();
        var key = "20991231-" + Convert.ToBase64String(new byte[64]);

        Assert.Equal(LicenseError.InvalidLicense, provider.Update(new CreateLicense(LicenseType.Professional, "Jane Doe", key, null)));
        Assert.Equal(LicenseStatus.NoLicense, provider.GetStatus());
        Assert.False(File.Exists(Path.Combine(_dir, LicenseProvider.FileName)));
    }

    [Fact]
    public void TrialRunsFromFirstUseAndExpires()
    {
        var provider = Provider();
        Assert.Null(provider.Update(CreateLicense.Trial));
        Assert.Equal(LicenseStatus.Valid, provider.GetStatus());
        Assert.Equal(LicenseProvider.TrialDays, provider.Get().TrialDaysLeft);

        var path = Path.Combine(_dir, LicenseProvider.FileName);
        var stored = JObject.Parse(File.ReadAllText(path));
        stored["TrialStarted"] = DateTimeOffset.UtcNow.AddDays(-LicenseProvider.TrialDays - 1);
        File.WriteAllText(path, stored.ToString());

        // Choosing the trial again does not start it again.
        Assert.Null(provider.Update(CreateLicense.Trial));
        Assert.Equal(LicenseStatus.TrialExpired, provider.GetStatus());
        Assert.False(provider.GetStatus().IsValid());
    }

    [Fact]
    public void LegacyLicenseIsReadAndChecked()
    {
        var path = Path.Combine(_dir, ".license");
        using (var aes = Aes.Create())
        {
            aes.Key = SHA256.HashData("legacy"u8);
            var json = "{\"LicenseType\":\"Professional\",\"Name\":\"Jane Doe\",\"LicenseKey\":\"20991231-AAAA\"}";
            File.WriteAllBytes(path, [.. aes.IV, .. aes.EncryptCbc(Encoding.UTF8.GetBytes(json), aes.IV)]);
        }

        var provider = Provider(new Legacy(path));
        Assert.Equal("Jane Doe", provider.Get().Name);
        Assert.Equal(LicenseStatus.LicenseRequired, provider.GetStatus());
    }

    private static void Click(AppProcess app, string name)
    {
        app.DumpUntil(name);
        Assert.Equal("ok", app.Send("click " + name));
    }

    // From the wizard's first step: Local, Trial, Next, Ok; the window closes.
    private static void StartTrial(AppProcess app)
    {
        Click(app, "btnLocalOption");
        Click(app, "rbTrial");
        Assert.Equal("ok", app.Send("click btnPositive"));
        Assert.Contains(app.DumpUntil("successfully completed"), l => l.Contains("ManicTime configuration has successfully completed"));
        Assert.Equal("ok", app.Send("click btnPositive"));
        Assert.DoesNotContain(app.DumpUntil("ConfigurationWizard", false), l => l.Contains("ConfigurationWizard"));
    }

    [Fact]
    public void WizardRefusesAKeyThenTheTrialMakesTheLicenseValid()
    {
        using var app = new AppProcess().Start();
        Click(app, "btnLocalOption");
        Click(app, "tbLicenseKey");
        Assert.Equal("ok", app.Send("set tbLicenseName Jane Doe"));
        Assert.Equal("ok", app.Send("set tbLicenseKey 20991231-AAAABBBB"));
        Assert.Equal("ok", app.Send("click btnPositive"));
        Assert.Contains("\"Invalid license\" \"Invalid license key or name.\"", app.WaitFor("alert"));
        Assert.Contains(app.DumpUntil("button btnPositive \"Next\""), l => l == "  textfield tbLicenseKey \"20991231-AAAABBBB\"");

        Assert.Equal("ok", app.Send("click btnNegative"));
        StartTrial(app);
        Assert.Equal(0, app.Stop());

        app.Start();
        app.WaitFor("Starting TrackerStoppingNotificationStartupService");
        Assert.DoesNotContain(app.Dump(), l => l.Contains("ConfigurationWizard"));
        Assert.Equal(0, app.Stop());
    }

    /// <summary>Issue 11: unlicensed, Cancel goes back to the first step; with a valid licence it closes the wizard (opened from the popup), whose first step has no Next.</summary>
    [Fact]
    public void CancelLeavesTheWizardOnlyWithAValidLicense()
    {
        using var app = new AppProcess().Start();
        Click(app, "btnLocalOption");
        Click(app, "rbTrial");
        Click(app, "btnNegative");
        StartTrial(app);

        Assert.Equal("ok", app.ClickStatusItem());
        Click(app, "menuChangeLicense");
        Assert.DoesNotContain(app.DumpUntil("btnLocalOption"), l => l.Contains("btnPositive"));
        Click(app, "btnLocalOption");
        app.DumpUntil("rbTrial");
        Assert.Equal("ok", app.Send("click btnNegative"));
        Assert.DoesNotContain(app.DumpUntil("ConfigurationWizard", false), l => l.Contains("ConfigurationWizard"));
    }

    [Fact]
    public void AboutShowsTheTrialAndChangesTheLicense()
    {
        using var app = new AppProcess().Start();
        StartTrial(app);
        Assert.Equal("ok", app.ClickStatusItem());
        Click(app, "menuAbout");

        var about = app.DumpUntil("LicenseName");
        Assert.Contains("  label LicenseName \"Trial\"", about);
        Assert.Contains($"  label License1_2 \"{LicenseProvider.TrialDays} days left\"", about);
        Assert.DoesNotContain(about, l => l.Contains("License2_2"));

        Click(app, "Change license");
        Assert.Contains(app.DumpUntil("btnLocalOption"), l => l.StartsWith("window") && l.EndsWith("ConfigurationWizardShellViewController"));
        Assert.Equal(0, app.Stop());
    }
}
