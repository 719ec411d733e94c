using ManicTime.Client.Licensing;

namespace Oblatix.ManicTime.Shared.ObservableClocks;

public interface IObservableLicenseStatus
{
    LicenseStatus LicenseStatus { get; }
}
