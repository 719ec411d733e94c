namespace Oblatix.ManicTime.Shared.Helpers;

public partial class Timeline
{
}
