using System.Globalization;
using System.Reactive.Subjects;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.ObservableClocks;

namespace ManicTime.Client.Licensing;

/// <summary>
/// The license kept in the data folder (else in the legacy license file), and its rules: a trial runs for
/// <see cref="TrialDays"/> days from its first use; a key ("yyyyMMdd-" + signature) is signed for the license type, name and
/// the date its free upgrades end, and that date must not be before the release date; a cloud subscription is the cloud
/// license server's to confirm.
/// </summary>
public class LicenseProvider(GlobalAppSettings appSettings, ILLProvider llProvider) : ILicenseProvider, IObservableLicenseStatus
{
    public const string FileName = "License.json";
    public const int TrialDays = 30;

    // The public half only: no key can be made from it.
    private const string PublicKey = "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEKhAvPPsCA5iMPVTesZlpX07xeMNr362/v76gkXDcsnzpg8LsRssT8JXToRBch6NzjITixDUrrP4yyEcQnwySkA==";

    private static readonly Subject<License> ChangesSubject = new();

    private record Stored(LicenseType LicenseType, string Name, string LicenseKey, string LicenseData, DateTimeOffset? TrialStarted);

    public IObservable<License> Changes => ChangesSubject;

    public LicenseStatus LicenseStatus => GetStatus();

    public License Get() => License.Current = ReadStored() is { } stored ? ToLicense(stored) : null;

    public string GetLicenseString() => Get() is { } l ? $"{l.LicenseType} {l.Name} {l.LicenseKey} ({GetStatus()})" : "No license";

    public LicenseStatus GetStatus() => Get() switch
    {
        null => LicenseStatus.NoLicense,
        { LicenseType: LicenseType.Trial } l => l.TrialDaysLeft > 0 ? LicenseStatus.Valid : LicenseStatus.TrialExpired,
        { LicenseType: LicenseType.Professional or LicenseType.SubscriptionFixed } l => Check(l) == null ? LicenseStatus.Valid : LicenseStatus.LicenseRequired,
        _ => LicenseStatus.LicenseRequired,
    };

    public License Create(CreateLicense createLicense) => ToLicense(ToStored(createLicense, ReadStored()));

    public LicenseError? Update(CreateLicense createLicense)
    {
        var stored = ToStored(createLicense, ReadStored());
        if (createLicense.Type is LicenseType.Professional or LicenseType.SubscriptionFixed && Check(ToLicense(stored)) is { } error)
            return error;
        Directory.CreateDirectory(DataDir);
        File.WriteAllText(Path.Combine(DataDir, FileName), JsonConvert.SerializeObject(stored));
        ChangesSubject.OnNext(Get());
        return null;
    }

    private string DataDir => appSettings.GetSnapshot().DataDir();

    // The trial's first use stays when the license changes, so a trial is not started twice.
    private static Stored ToStored(CreateLicense c, Stored old) =>
        new(c.Type, c.Name, c.Key, c.LicenseData, old?.TrialStarted ?? (c.Type == LicenseType.Trial ? DateTimeOffset.UtcNow : null));

    private static License ToLicense(Stored s) => new()
    {
        LicenseType = s.LicenseType,
        Name = s.Name,
        LicenseKey = s.LicenseKey,
        LicenseData = s.LicenseData,
        TrialDaysLeft = s.LicenseType == LicenseType.Trial ? DaysLeft(s.TrialStarted ?? DateTimeOffset.UtcNow) : 0,
        FreeUpgradeExpirationDate = s.LicenseType == LicenseType.Trial ? null : UpgradesEnd(s.LicenseKey),
    };

    private static int DaysLeft(DateTimeOffset started)
    {
        var used = DateTimeOffset.UtcNow - started;
        return used < TimeSpan.Zero ? 0 : Math.Max(0, (int)Math.Ceiling(TrialDays - used.TotalDays));
    }

    private static DateTime? UpgradesEnd(string key) =>
        DateTime.TryParseExact(key?.Split('-')[0], "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) ? date : null;

    private LicenseError? Check(License license)
    {
        var parts = (license.LicenseKey ?? "").Split('-', 2);
        var signature = new byte[128];
        if (parts.Length != 2 || string.IsNullOrEmpty(license.Name) || UpgradesEnd(parts[0]) is not { } upgradesEnd
            || !Convert.TryFromBase64String(parts[1], signature, out var length))
            return LicenseError.InvalidLicense;

        using var ecdsa = ECDsa.Create();
        ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKey), out _);
        if (!ecdsa.VerifyData(Encoding.UTF8.GetBytes($"{license.LicenseType}|{license.Name}|{parts[0]}"), signature.AsSpan(0, length), HashAlgorithmName.SHA256))
            return LicenseError.InvalidLicense;

        var releaseDate = appSettings.GetSnapshot().Get<DateTime?>("application.releaseDate") ?? DateTime.MaxValue;
        return upgradesEnd < releaseDate ? LicenseError.ExpiredInitialProductUpgrades : null;
    }

    private Stored ReadStored()
    {
        var path = Path.Combine(DataDir, FileName);
        return File.Exists(path) ? JsonConvert.DeserializeObject<Stored>(File.ReadAllText(path)) : ReadLegacy();
    }

    // The legacy file: a 16-byte IV, then the license as JSON, AES-encrypted with the SHA-256 of the legacy key.
    private Stored ReadLegacy()
    {
        if (llProvider == null)
            return null;
        var (key, path, fallbackPath) = llProvider.GetLLData();
        if (new[] { path, fallbackPath }.FirstOrDefault(File.Exists) is not { } file)
            return null;
        try
        {
            var bytes = File.ReadAllBytes(file);
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(key);
            return JsonConvert.DeserializeObject<Stored>(Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16))));
        }
        catch (Exception e) when (e is CryptographicException or JsonException or ArgumentException)
        {
            ApplicationLog.WriteError("Legacy license " + file, e);
            return null;
        }
    }
}
