namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

public static partial class ChangeLogSchemas
{
}
