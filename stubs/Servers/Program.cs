// Part of the outside-servers stand-in: one small program on loopback that stands in for the tracker's outside servers:
// the sync server (a small working replacement), the licence servers (they always refuse), the error-report receiver,
// the update check and the sign-in (OpenID Connect) server. Start:
//   dotnet run --project stubs/Servers -- --port 8090 --user u --password p [--web-sign-in] [--client-settings file.json]
//     [--reports dir] [--versions versions.json] [--server-version 2025.1.0]
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Servers;

var options = Args.Parse(args);
var port = int.Parse(options.GetValueOrDefault("port", "8090"));
var builder = WebApplication.CreateSlimBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
var app = builder.Build();
var baseUrl = $"http://127.0.0.1:{port}";
var signIn = new SignIn(baseUrl);
var sync = new SyncServer(options, signIn);

sync.Map(app);
signIn.Map(app);

// Licence servers (cloud and server licences): always refuse.
app.Map("/licenses/{**rest}", () => Results.Json(new { error = "Licence refused." }, statusCode: 403));

// Error reports: each body is stored as a file of its own.
var reports = options.GetValueOrDefault("reports", Path.Combine(Path.GetTempPath(), "ManicTimeServers", "errorReports"));
app.MapPost("/errorReports", async (HttpRequest request) =>
{
    Directory.CreateDirectory(reports);
    using var body = new StreamReader(request.Body);
    await File.WriteAllTextAsync(Path.Combine(reports, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.json"), await body.ReadToEndAsync());
    return Results.Ok();
});

// Update check: the version of an application from the data file.
var versions = options.GetValueOrDefault("versions", Path.Combine(AppContext.BaseDirectory, "versions.json"));
app.MapGet("/versions/{**applicationName}", (string applicationName) =>
    JsonNode.Parse(File.ReadAllText(versions), documentOptions: new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip })?[applicationName] is { } v
        ? Results.Text(v.ToJsonString(), "application/json") : Results.NotFound());

app.Start();
Console.WriteLine($"Servers stand-in listening on {baseUrl}");
app.WaitForShutdown();

namespace Servers
{
    static class Args
    {
        /// <summary>"--name value" pairs; a "--flag" followed by another option or nothing is "true".</summary>
        public static Dictionary<string, string> Parse(string[] args)
        {
            var d = new Dictionary<string, string>();
            for (var i = 0; i < args.Length; i++)
                if (args[i].StartsWith("--"))
                    d[args[i][2..]] = i + 1 < args.Length && !args[i + 1].StartsWith("--") ? args[++i] : "true";
            return d;
        }
    }
}
