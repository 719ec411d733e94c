using System.Diagnostics;
using System.Reflection;
using System.Text.Json.Nodes;
using Xunit;

namespace ManicTime.Tests;

/// <summary>The app in MCP mode (`--mcp`) as a child process, spoken to over stdio.</summary>
public sealed class McpTests : IDisposable
{
    private static readonly string AppDll = Path.Combine(typeof(McpTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "AppDir").Value!, "ManicTime.dll");

    private readonly string _tmp = Directory.CreateTempSubdirectory("mt-mcp-").FullName;
    private Process? _process;

    public void Dispose()
    {
        _process?.Kill();
        _process?.Dispose();
        Directory.Delete(_tmp, true);
    }

    private void Start()
    {
        var info = new ProcessStartInfo("dotnet", [AppDll, "--mcp"]) { RedirectStandardInput = true, RedirectStandardOutput = true };
        // The tracker's socket is in the temp folder: a fresh one has no tracker.
        info.Environment["TMPDIR"] = _tmp + "/";
        _process = Process.Start(info)!;
    }

    private async Task<JsonNode> SendAsync(int id, string method, string parameters)
    {
        await _process!.StandardInput.WriteLineAsync($"{{\"jsonrpc\":\"2.0\",\"id\":{id},\"method\":\"{method}\",\"params\":{parameters}}}");
        await _process.StandardInput.FlushAsync();
        while (true)
        {
            var line = await _process.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(30)) ?? throw new EndOfStreamException();
            var message = JsonNode.Parse(line)!;
            if ((int?)message["id"] == id)
                return message["result"] ?? throw new Exception(line);
        }
    }

    [Fact]
    public async Task ToolCallWithNoTrackerSaysSoAndServerKeepsRunning()
    {
        Start();
        await SendAsync(1, "initialize", "{\"protocolVersion\":\"2025-06-18\",\"capabilities\":{},\"clientInfo\":{\"name\":\"test\",\"version\":\"1\"}}");
        var tools = (await SendAsync(2, "tools/list", "{}"))["tools"]!.AsArray().Select(t => (string)t!["name"]!);
        Assert.Equal(["get_timelines", "get_activities"], tools);

        for (var id = 3; id <= 4; id++)
        {
            var result = await SendAsync(id, "tools/call", "{\"name\":\"get_timelines\",\"arguments\":{}}");
            Assert.True((bool)result["isError"]!);
            Assert.Contains("The tracker is not running", (string)result["content"]![0]!["text"]!);
        }
    }
}
