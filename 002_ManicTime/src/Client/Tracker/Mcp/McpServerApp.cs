namespace ManicTime.Client.Tracker.Mcp;

public static partial class McpServerApp
{
}
