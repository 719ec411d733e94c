namespace Oblatix.ManicTime.Shared.AppSettings;

public partial interface IGlobalAppSettingsSnapshot
{
}
