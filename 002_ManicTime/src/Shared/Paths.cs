namespace Oblatix.ManicTime.Shared;

public static partial class Paths
{
}
