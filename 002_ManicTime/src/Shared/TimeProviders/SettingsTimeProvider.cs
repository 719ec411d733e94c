namespace Oblatix.ManicTime.Shared.TimeProviders;

public static class SettingsTimeProvider
{
    public static TimeProvider Current { get; set; } = TimeProvider.System;
}
