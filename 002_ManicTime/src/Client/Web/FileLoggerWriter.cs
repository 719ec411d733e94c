namespace ManicTime.Client.Web;

/// <summary>Writes the application log to a file in the data folder.</summary>
public class FileLoggerWriter
{
}
