namespace Oblatix.ManicTime.Shared.ConsoleWriting;

/// <summary>Keeps what was written, for showing later in a window.</summary>
public class MemoryConsoleWriterOutput : IConsoleWriterOutput
{
    private readonly List<MemoryConsoleWriterEntry> _entries = new();

    public IReadOnlyList<MemoryConsoleWriterEntry> Entries
    {
        // Returns a copy, so callers may enumerate while other threads keep writing.
        get { lock (_entries) return _entries.ToArray(); }
    }

    public void Write(string entry, ConsoleLineEnding lineEnding, ConsoleWriterEntryType entryType)
    {
        lock (_entries) _entries.Add(new MemoryConsoleWriterEntry(entry, lineEnding, entryType));
    }
}
