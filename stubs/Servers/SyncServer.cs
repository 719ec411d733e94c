// Part of the outside-servers stand-in: the sync server's small working replacement (version, sign-in by user and
// password or by web sign-in, client settings, devices and what they publish). Its routes are this project's own protocol.
using System.Text;

namespace Servers;

record Activity(string Name, DateTimeOffset StartTime, DateTimeOffset EndTime, string Group);

record PublishRequest(string DeviceName, Activity[] Activities);

class Device(string id)
{
    public string Id { get; } = id;
    public string Name { get; set; }
    public DateTimeOffset LastUpdate { get; set; }
    public Dictionary<string, List<Activity>> Timelines { get; } = [];
}

class SyncServer(Dictionary<string, string> options, SignIn signIn)
{
    readonly Dictionary<string, Device> _devices = [];

    public void Map(WebApplication app)
    {
        app.MapGet("/api/version", () => new { version = options.GetValueOrDefault("server-version", "2025.1.0") });
        var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
            Authorized(context.HttpContext.Request) ? await next(context) : Challenge(context.HttpContext.Response));

        api.MapGet("/clientSettings", () => options.TryGetValue("client-settings", out var file)
            ? Results.Text(File.ReadAllText(file), "application/json") : Results.Json(new { }));

        api.MapGet("/devices", () =>
        {
            lock (_devices)
                return _devices.Values.Select(d => new
                {
                    id = d.Id, name = d.Name, lastUpdate = d.LastUpdate,
                    timelines = d.Timelines.Select(t => new { schemaName = t.Key, activities = t.Value }).ToList()
                }).ToList();
        });

        // What the server holds of a device's timeline: the end of its last activity, so the device sends only what is newer.
        api.MapGet("/devices/{id}/sync", (string id, string schema) =>
        {
            lock (_devices)
                return new { lastEnd = _devices.GetValueOrDefault(id)?.Timelines.GetValueOrDefault(schema)?.LastOrDefault()?.EndTime };
        });

        // A device publishes a timeline's activities: they replace what the server holds from the first one's start on.
        api.MapPost("/devices/{id}/sync", (string id, string schema, PublishRequest request) =>
        {
            lock (_devices)
            {
                if (!_devices.TryGetValue(id, out var device)) _devices[id] = device = new Device(id);
                device.Name = request.DeviceName ?? device.Name;
                device.LastUpdate = DateTimeOffset.UtcNow;
                if (!device.Timelines.TryGetValue(schema, out var held)) device.Timelines[schema] = held = [];
                if (request.Activities.Length > 0)
                {
                    var from = request.Activities.Min(a => a.StartTime);
                    held.RemoveAll(a => a.StartTime >= from);
                    held.AddRange(request.Activities);
                    held.Sort((a, b) => a.StartTime.CompareTo(b.StartTime));
                }
                return new { lastEnd = held.LastOrDefault()?.EndTime };
            }
        });

        // The server's own page ("Go to server").
        app.MapGet("/", () =>
        {
            lock (_devices)
                return Results.Text("ManicTime Server stand-in\n" + string.Join("\n", _devices.Values.Select(d => $"{d.Name} ({d.Id}): last update {d.LastUpdate:u}")));
        });
    }

    bool Authorized(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        if (header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        {
            string text;
            try { text = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..].Trim())); }
            catch (FormatException) { return false; }
            return text == $"{options.GetValueOrDefault("user")}:{options.GetValueOrDefault("password")}";
        }
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) && WebSignIn && signIn.IsIssued(header[7..].Trim());
    }

    bool WebSignIn => options.ContainsKey("web-sign-in");

    IResult Challenge(HttpResponse response)
    {
        response.Headers.Append("WWW-Authenticate", "Basic realm=\"ManicTime\"");
        if (WebSignIn) response.Headers.Append("WWW-Authenticate", $"Bearer authority=\"{signIn.Authority}\"");
        return Results.Unauthorized();
    }
}
