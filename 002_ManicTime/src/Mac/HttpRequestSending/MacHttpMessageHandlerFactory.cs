/*
 * Builds HTTP client handlers whose credentials answer only NTLM challenges, passing the caller's
 * credentials through for that scheme alone.
 */
using System.Net;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Http.HttpRequestSending;

namespace ManicTime.Mac.HttpRequestSending;

public class MacHttpMessageHandlerFactory : Oblatix.ManicTime.Shared.Http.HttpRequestSending.IHttpMessageHandlerFactory
{
    public HttpMessageHandler Create(ICredentials? credentials, string hostUrl)
    {
        return new HttpClientHandler
        {
            Credentials = new MacCredentials(credentials)
        };
    }
    
    private class MacCredentials(ICredentials? credentials) : ICredentials
    {
        public NetworkCredential? GetCredential(Uri uri, string authType)
        {
            // The match is case-insensitive. Basic, Negotiate or any other scheme gets null, and
            // so does NTLM when no credentials were given.
            return authType.EqualsIgnoringCase("NTLM")
                ? credentials?.GetCredential(uri, authType)
                : null;
        }
    }
}
