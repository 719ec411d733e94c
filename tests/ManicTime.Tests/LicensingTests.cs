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
}
