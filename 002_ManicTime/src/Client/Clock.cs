namespace ManicTime.Client;

public class Clock
{
    public static Clock System { get; } = new();

    public DateTimeOffset Now() => DateTimeOffset.Now;
}
