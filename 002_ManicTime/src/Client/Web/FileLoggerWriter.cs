namespace ManicTime.Client.Web;

/// <summary>Writes the application log to a file in the data folder.</summary>
public class FileLoggerWriter
{
    private readonly object _sync = new();

    public FileLoggerWriter(string filePath)
    {
        FilePath = filePath;
        Directory.CreateDirectory(Path.GetDirectoryName(filePath)!);
    }

    public string FilePath { get; }

    // Opened for each line, so a second instance appends to the same file.
    public void Write(string line)
    {
        lock (_sync) File.AppendAllText(FilePath, line + Environment.NewLine);
    }
}
