using System.Reactive.Linq;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.Licensing.LicenseWindowPublishing;

/// <summary>Tells when the license wizard must be shown: at the start, when there is no valid license.</summary>
public class LicenseWindowPublisherService(ILicenseProvider licenseProvider)
{
    public IObservable<ShowLicenseWindowEvent> Observe() => Observable.Defer(() =>
        licenseProvider.GetStatus() is var status && status.IsValid()
            ? Observable.Empty<ShowLicenseWindowEvent>()
            : Observable.Return(new ShowLicenseWindowEvent(ConfigurationMode.Initial, ConfigurationOpenReason.Initial, status)));
}
