namespace ManicTime.Client.Web.Startup;

public static partial class WebClientStartupHandler
{
}
