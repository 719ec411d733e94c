namespace ManicTime.Client.ConfigurationWizard.ServerCredentialsView;

public static partial class ServerFeatures
{
}
