namespace Oblatix.ManicTime.Shared.TimeProviders;

public static partial class SettingsTimeProvider
{
}
