namespace Oblatix.ManicTime.Shared.ConsoleWriting;

public enum ConsoleLineEnding
{
    None,
    WriteLine
}
