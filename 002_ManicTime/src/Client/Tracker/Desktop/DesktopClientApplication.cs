using Microsoft.AspNetCore.Builder;

namespace ManicTime.Client.Tracker.Desktop;

public static class DesktopClientApplication
{
    public static WebApplicationBuilder CreateBuilderWithUnixSocket(string socketPath) => throw new NotImplementedException("issue 3");

    public static WebApplication UseDesktopClient(this WebApplication app) => throw new NotImplementedException("issue 3");
}
