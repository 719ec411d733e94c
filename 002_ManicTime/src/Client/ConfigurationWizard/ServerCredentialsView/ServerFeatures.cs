namespace ManicTime.Client.ConfigurationWizard.ServerCredentialsView;

/// <summary>Server features the client depends on, with the first server version that has each.</summary>
public static class ServerFeatures
{
    public const string ServerTagTimeline = nameof(ServerTagTimeline);

    public static Version GetMinServerVersionForFeature(string feature) => feature switch
    {
        ServerTagTimeline => new Version(4, 0),
        _ => throw new ArgumentOutOfRangeException(nameof(feature), feature, null)
    };
}
