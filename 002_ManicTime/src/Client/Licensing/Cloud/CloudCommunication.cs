namespace ManicTime.Client.Licensing.Cloud;

/// <summary>Talking to the cloud server.</summary>
public class CloudCommunication
{
    /// <summary>The server credentials of a cloud subscription.</summary>
    public class CloudCredentials
    {
    }
}
