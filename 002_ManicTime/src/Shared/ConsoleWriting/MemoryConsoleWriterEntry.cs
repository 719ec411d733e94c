namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public class MemoryConsoleWriterEntry(string entry, ConsoleLineEnding lineEnding, ConsoleWriterEntryType entryType)
{
    public string Entry { get; } = entry;
    public ConsoleLineEnding LineEnding { get; } = lineEnding;
    public ConsoleWriterEntryType EntryType { get; } = entryType;
}
