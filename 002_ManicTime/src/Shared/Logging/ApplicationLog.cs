namespace Oblatix.ManicTime.Shared.Logging;

public static partial class ApplicationLog
{
}
