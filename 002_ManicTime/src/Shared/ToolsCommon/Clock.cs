namespace Oblatix.ToolsCommon;

public static class Clock
{
    public static SystemClock System { get; } = new();
}

public sealed class SystemClock
{
    public DateTimeOffset Now() => DateTimeOffset.Now;
}
