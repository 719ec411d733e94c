namespace Oblatix.ManicTime.Shared.ObservableClocks;

public static partial class ObservableClock
{
}
