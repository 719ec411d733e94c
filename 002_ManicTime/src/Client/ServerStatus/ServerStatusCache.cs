namespace ManicTime.Client.ServerStatus;

public partial class ServerStatusCache
{
}
