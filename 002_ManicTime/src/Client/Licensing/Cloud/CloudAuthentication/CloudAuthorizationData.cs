namespace ManicTime.Client.Licensing.Cloud.CloudAuthentication;

/// <summary>The tokens of a finished cloud sign-in.</summary>
public class CloudAuthorizationData(string accessToken, string refreshToken, DateTimeOffset accessTokenExpiration, DateTimeOffset? authenticationTime, string userName)
{
    public string AccessToken { get; } = accessToken;
    public string RefreshToken { get; } = refreshToken;
    public DateTimeOffset AccessTokenExpiration { get; } = accessTokenExpiration;
    /// <summary>
    /// Null when the sign-in did not report when the user authenticated.
    /// </summary>
    public DateTimeOffset? AuthenticationTime { get; } = authenticationTime;
    public string UserName { get; } = userName;
}
