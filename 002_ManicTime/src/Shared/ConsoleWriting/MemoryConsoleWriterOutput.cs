namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public partial class MemoryConsoleWriterOutput
{
}
