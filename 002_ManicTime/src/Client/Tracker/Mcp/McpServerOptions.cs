namespace ManicTime.Client.Tracker.Mcp;

public partial class McpServerOptions
{
}
