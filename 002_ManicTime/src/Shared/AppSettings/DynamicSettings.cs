namespace Oblatix.ManicTime.Shared.AppSettings;

public partial class DynamicSettings
{
}
