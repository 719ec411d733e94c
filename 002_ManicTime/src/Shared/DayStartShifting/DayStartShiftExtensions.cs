using Oblatix.ManicTime.Shared.TimeProviders;

namespace Oblatix.ManicTime.Shared.DayStartShifting;

public static class DayStartShiftExtensions
{
    /// <summary>The local date a moment belongs to when days start dayStartShift after midnight.</summary>
    public static DateOnly ToLocalDateOnly(this DateTimeOffset time, TimeSpan dayStartShift) =>
        DateOnly.FromDateTime(time.ToClockLocalTime().DateTime - dayStartShift);
}
