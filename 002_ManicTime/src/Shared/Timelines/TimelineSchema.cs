namespace Oblatix.ManicTime.Shared.Timelines;

public class TimelineSchema(string typeName)
{
    public TimelineType Type { get; } = new(typeName);
}

public class TimelineType(string name)
{
    public string Name { get; } = name;
}
