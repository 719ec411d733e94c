namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public static partial class ConsoleLineEnding
{
}
