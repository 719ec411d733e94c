namespace ManicTime.Client.Web.Tray;

public partial class TrayIconService
{
}
