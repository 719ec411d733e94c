namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public interface IConsoleWriterOutput
{
    void Write(string entry, ConsoleLineEnding lineEnding, ConsoleWriterEntryType entryType);
}
