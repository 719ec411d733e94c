namespace ManicTime.Client.Licensing;

/// <summary>What the user chose to license with, before it is checked.</summary>
public class CreateLicense(LicenseType type, string name, string key, string licenseData)
{
    public static CreateLicense Trial { get; } = new(LicenseType.Trial, null, null, null);

    public LicenseType Type { get; } = type;
    public string Name { get; } = name;
    public string Key { get; } = key;
    public string LicenseData { get; } = licenseData;
}
