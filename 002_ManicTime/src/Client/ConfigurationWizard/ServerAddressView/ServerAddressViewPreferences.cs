namespace ManicTime.Client.ConfigurationWizard.ServerAddressView;

public partial class ServerAddressViewPreferences
{
}
