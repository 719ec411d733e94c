namespace Oblatix.ManicTime.Shared.Timelines;

public class Timeline
{
    public string PublishKey { get; init; }
    public TimelineSchema Schema { get; init; }
}
