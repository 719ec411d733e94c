using Oblatix.ManicTime.Shared.TimeProviders;

namespace Oblatix.ManicTime.Shared.ObservableClocks;

public static class ObservableClock
{
    /// <summary>
    /// Follows whatever SettingsTimeProvider.Current is at each read.
    /// </summary>
    public static DateTimeOffset Now => SettingsTimeProvider.Current.GetLocalNow();
}
