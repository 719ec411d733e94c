namespace Oblatix.ManicTime.Shared.Logging;

/// <summary>Application log: lines go to standard error and to the registered writers.</summary>
public static class ApplicationLog
{
    private static readonly List<Action<string>> Writers = new();

    public static void AddWriter(Action<string> writer)
    {
        lock (Writers) Writers.Add(writer);
    }

    public static void WriteInfo(string message) => Write("INFO", message);

    public static void WriteError(string message) => Write("ERROR", message);

    public static void WriteError(Exception exception) => Write("ERROR", exception?.ToString());

    public static void WriteError(string source, Exception exception) => Write("ERROR", source + ": " + exception);

    public static void Write(string level, string message)
    {
        var line = $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz} {level} {message}";
        Action<string>[] writers;
        // Writers are copied under the lock and called outside it, so a writer may itself call
        // AddWriter.
        lock (Writers) writers = Writers.ToArray();
        Console.Error.WriteLine(line);
        // A writer that throws skips the later writers, and the exception reaches the caller.
        foreach (var writer in writers)
            writer(line);
    }
}
