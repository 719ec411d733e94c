namespace ManicTime.Client.Licensing.LicenseWindowPublishing;

/// <summary>Tells when the license wizard must be shown.</summary>
public class LicenseWindowPublisherService
{
    public IObservable<ShowLicenseWindowEvent> Observe() => throw new NotImplementedException("issue 3");
}
