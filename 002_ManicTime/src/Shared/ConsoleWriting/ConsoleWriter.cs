namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public static class ConsoleWriter
{
    /// <summary>
    /// An in-memory output is used until another one is assigned.
    /// </summary>
    public static IConsoleWriterOutput Output { get; set; } = new MemoryConsoleWriterOutput();

    public static void Error(string text) => Output.Write(text, ConsoleLineEnding.WriteLine, ConsoleWriterEntryType.Error);
}
