namespace Oblatix.ManicTime.Shared.AppSettings;

public partial interface IGlobalAppSettingsUpdater : IDisposable
{
}
