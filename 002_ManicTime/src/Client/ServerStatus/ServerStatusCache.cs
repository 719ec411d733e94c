using ManicTime.Client.Web.Localization;

namespace ManicTime.Client.ServerStatus;

public class ServerStatusCache
{
    public ServerStatusViewItem GetServerStatusViewItem(HardcodedWebClientTranslation translation) => throw new NotImplementedException("issue 6");
}
