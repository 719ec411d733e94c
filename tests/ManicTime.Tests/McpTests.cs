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
    private int _id;

    public void Dispose()
    {
        _process?.Kill();
        _process?.Dispose();
        Directory.Delete(_tmp, true);
    }

    /// <summary>Starts MCP mode with the tracker's socket in the given temp folder (a fresh one has no tracker) and initializes.</summary>
    private async Task StartAsync(string? tmpDir = null)
    {
        var info = new ProcessStartInfo("dotnet", [AppDll, "--mcp"]) { RedirectStandardInput = true, RedirectStandardOutput = true };
        info.Environment["TMPDIR"] = (tmpDir ?? _tmp) + "/";
        _process = Process.Start(info)!;
        await SendAsync("initialize", "{\"protocolVersion\":\"2025-06-18\",\"capabilities\":{},\"clientInfo\":{\"name\":\"test\",\"version\":\"1\"}}");
    }

    private async Task<JsonNode> SendAsync(string method, string parameters)
    {
        var id = ++_id;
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

    private async Task<(bool IsError, string Text)> CallAsync(string tool, string arguments = "{}")
    {
        var result = await SendAsync("tools/call", $"{{\"name\":\"{tool}\",\"arguments\":{arguments}}}");
        return ((bool?)result["isError"] ?? false, (string)result["content"]![0]!["text"]!);
    }

    [Fact]
    public async Task ReadsTheRunningTrackersActivities()
    {
        using var tracker = new AppProcess().Start();
        // A trial through the wizard, as a new user starts one (it shows once start-up is done).
        for (var i = 0; tracker.Send("click btnLocalOption") != "ok"; i++)
        {
            Assert.True(i < 100);
            await Task.Delay(100);
        }
        foreach (var name in new[] { "rbTrial", "btnPositive", "btnPositive" })
            Assert.Equal("ok", tracker.Send("click " + name));
        await StartAsync(tracker.Folder);

        var from = DateTimeOffset.Now.AddHours(-1).ToString("o");
        for (var i = 0; ; i++)
        {
            var (isError, text) = await CallAsync("get_timelines");
            var apps = isError ? null : JsonNode.Parse(text)!.AsArray().FirstOrDefault(t => (string)t!["schema"]!["type"]!["name"]! == "ManicTime/Applications");
            if (apps != null)
            {
                var activities = await CallAsync("get_activities", $"{{\"publishKey\":\"{apps["publishKey"]}\",\"from\":\"{from}\",\"to\":\"{DateTimeOffset.Now.AddHours(1):o}\"}}");
                Assert.False(activities.IsError, activities.Text);
                if (JsonNode.Parse(activities.Text)!["activities"]!.AsObject().Count > 0)
                    return;
            }
            Assert.True(i < 60, text);
            await Task.Delay(500);
        }
    }

    [Fact]
    public async Task ToolCallWithNoTrackerSaysSoAndServerKeepsRunning()
    {
        await StartAsync();
        var tools = (await SendAsync("tools/list", "{}"))["tools"]!.AsArray().Select(t => (string)t!["name"]!);
        Assert.Equal(["get_timelines", "get_activities"], tools);

        for (var i = 0; i < 2; i++)
        {
            var (isError, text) = await CallAsync("get_timelines");
            Assert.True(isError);
            Assert.Contains("The tracker is not running", text);
        }
    }
}
