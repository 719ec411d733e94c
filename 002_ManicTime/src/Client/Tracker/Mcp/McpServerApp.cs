namespace ManicTime.Client.Tracker.Mcp;

public static class McpServerApp
{
    /// <summary>The command-line argument that starts MCP mode instead of the tracker.</summary>
    public const string McpArgument = "--mcp";

    /// <summary>Serves MCP on stdio when the arguments ask for it (then true); otherwise false.</summary>
    public static Task<bool> StartIfRequestedAsync(string[] args, McpServerOptions options)
    {
        if (!args.Contains(McpArgument))
            return Task.FromResult(false);
        throw new NotImplementedException("issue 8");
    }
}
