namespace ManicTime.Client.Licensing;

public interface ILicenseProvider : ILR, ILU
{
    /// <summary>The stored license's status under the license rules.</summary>
    LicenseStatus GetStatus();

    /// <summary>The license after each change.</summary>
    IObservable<License> Changes { get; }
}
