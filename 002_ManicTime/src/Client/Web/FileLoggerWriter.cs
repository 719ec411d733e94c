namespace ManicTime.Client.Web;

public partial class FileLoggerWriter
{
}
