namespace ManicTime.Client.Licensing;

/// <summary>Makes a license from the user's choice.</summary>
public interface ILU
{
    /// <summary>The license the choice gives, not checked and not stored.</summary>
    License Create(CreateLicense createLicense);

    /// <summary>Checks the choice and stores it as the license; a refused choice comes back as the error and stores nothing.</summary>
    LicenseError? Update(CreateLicense createLicense);
}
