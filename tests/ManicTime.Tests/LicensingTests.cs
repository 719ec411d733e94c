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

    // The wizard's steps run in the background: dumps until a visible line has the text (or, with present false, none has).
    private static IReadOnlyList<string> DumpUntil(AppProcess app, string text, bool present = true)
    {
        for (var i = 0; ; i++)
        {
            var dump = app.Dump();
            if (dump.Any(l => l.Contains(text)) == present || i == 100)
                return dump;
            Thread.Sleep(100);
        }
    }

    private static void Click(AppProcess app, string name)
    {
        DumpUntil(app, name);
        Assert.Equal("ok", app.Send("click " + name));
    }

    // From the wizard's first step: Local, Trial, Next, Ok; the window closes.
    private static void StartTrial(AppProcess app)
    {
        Click(app, "btnLocalOption");
        Click(app, "rbTrial");
        Assert.Equal("ok", app.Send("click btnPositive"));
        Assert.Contains(DumpUntil(app, "successfully completed"), l => l.Contains("ManicTime configuration has successfully completed"));
        Assert.Equal("ok", app.Send("click btnPositive"));
        Assert.DoesNotContain(DumpUntil(app, "ConfigurationWizard", false), l => l.Contains("ConfigurationWizard"));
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
        Assert.Contains(DumpUntil(app, "button btnPositive \"Next\""), l => l == "  textfield tbLicenseKey \"20991231-AAAABBBB\"");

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
        Assert.DoesNotContain(DumpUntil(app, "btnLocalOption"), l => l.Contains("btnPositive"));
        Click(app, "btnLocalOption");
        DumpUntil(app, "rbTrial");
        Assert.Equal("ok", app.Send("click btnNegative"));
        Assert.DoesNotContain(DumpUntil(app, "ConfigurationWizard", false), l => l.Contains("ConfigurationWizard"));
    }

    [Fact]
    public void AboutShowsTheTrialAndChangesTheLicense()
    {
        using var app = new AppProcess().Start();
        StartTrial(app);
        Assert.Equal("ok", app.ClickStatusItem());
        Click(app, "menuAbout");

        var about = DumpUntil(app, "LicenseName");
        Assert.Contains("  label LicenseName \"Trial\"", about);
        Assert.Contains($"  label License1_2 \"{LicenseProvider.TrialDays} days left\"", about);
        Assert.DoesNotContain(about, l => l.Contains("License2_2"));

        Click(app, "Change license");
        Assert.Contains(DumpUntil(app, "btnLocalOption"), l => l.StartsWith("window") && l.EndsWith("ConfigurationWizardShellViewController"));
        Assert.Equal(0, app.Stop());
    }
}
