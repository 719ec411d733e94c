namespace Oblatix.ManicTime.Shared.ObservableClocks;

public partial interface IObservableLicenseStatus
{
}
