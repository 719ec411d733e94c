namespace ManicTime.Client.Licensing;

/// <summary>Reads the stored license.</summary>
public interface ILR
{
    /// <summary>Null when there is no license.</summary>
    License Get();

    /// <summary>The license as text for error reports.</summary>
    string GetLicenseString();
}
