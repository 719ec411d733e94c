using System.Net;

namespace ManicTime.Client.ServerCommunication;

/// <summary>A web sign-in's access token as the server's credentials; it has no user name or password to give.</summary>
public class BearerCredential(string accessToken) : ICredentials
{
    public string AccessToken { get; } = accessToken;

    public NetworkCredential GetCredential(Uri uri, string authType) => null;
}
