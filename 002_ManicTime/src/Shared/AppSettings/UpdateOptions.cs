namespace Oblatix.ManicTime.Shared.AppSettings;

public static partial class UpdateOptions
{
}
