namespace ManicTime.Client.ConfigurationWizard.ServerAddressView;

public class ServerAddressViewPreferences
{
    public bool Skip { get; init; }
    public string Url { get; init; }
}
