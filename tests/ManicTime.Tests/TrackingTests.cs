using System.Net.WebSockets;
using System.Text;
using ManicTime.Client.Tracker.ScheduledTracking;
using ManicTime.Client.Tracker.Tracking;
using Microsoft.Data.Sqlite;
using Oblatix.ManicTime.Shared.ImageServiceProvider.ImageSharp;
using Xunit;

namespace ManicTime.Tests;

/// <summary>Issue 4: tracking, the browser plug-in, off the record and export, through the whole app (a trial started in the wizard).</summary>
public class TrackingTests
{
    [Fact]
    public void TrackedApplicationHasItsIconColourAndExportsAsCsv()
    {
        using var app = new AppProcess(new { fakePlugin = new { enabled = false } }).Start();
        StartTrial(app);
        // Waits for a tracked application group, leaving out the 'Active' group.
        var group = Until(() => Rows(app, "SELECT g.Name, g.Color, g.Icon32 FROM Activity a JOIN \"Group\" g USING (GroupId) WHERE g.Key <> 'Active'"));
        Assert.Equal("ManicTime", group[0][0]);
        // The stored colour must be the average colour of the stored 32 pixel icon; the cast to
        // long matches how SQLite integers are read back.
        Assert.Equal((long)new ImageSharpImageServiceProvider().GetAverageColor((byte[])group[0][2]), group[0][1]);
        // Waits until an Active row has a nonzero length.
        Until(() => Rows(app, "SELECT 1 FROM Activity WHERE Name = 'Active' AND EndTime > StartTime"));

        var file = Path.Combine(app.Folder, "today.csv");
        Export(app, file);
        // Blank lines are dropped; the wait ends once the file exists and has a non-empty line.
        var lines = Until(() => File.Exists(file) ? File.ReadAllLines(file).Where(l => l != "").ToList() : []);
        // The file may begin with a UTF-8 byte order mark.
        Assert.Equal("Name,Start,End,Duration,Process", lines[0].TrimStart('\uFEFF'));
        Assert.Matches(@"^ManicTime,\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d{4}-\d\d-\d\d \d\d:\d\d:\d\d,\d\d:\d\d:\d\d,ManicTime$", lines[1]);
    }

    [Fact]
    public void BrowserTabBecomesTheDocumentAndOffTheRecordRecordsNothing()
    {
        using var app = new AppProcess().Start();
        StartTrial(app);
        // Exactly one such log line is expected; the port is the text after its last colon,
        // without the trailing slash.
        var port = Until(() => Log(app, "Document socket server listening on ws://127.0.0.1:")).Single().Split(':')[^1].TrimEnd('/');
        // The tab is sent again over a new connection until it shows: the socket library drops, and then stops reading,
        // a connection whose first message comes while it is still opening it.
        ClientWebSocket socket = null;
        List<object[]> Tab(string json, string sql) => Until(() =>
        {
            try
            {
                // The previous socket is disposed before each new attempt.
                socket?.Dispose();
                socket = new ClientWebSocket();
                socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/"), default).Wait();
                socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, default).Wait();
            }
            catch (AggregateException)
            {
                // Wait wraps connect and send failures in AggregateException; an empty result
                // makes Until try again.
                return [];
            }
            return Rows(app, sql);
        });

        Assert.Equal(["example.com", "https://www.example.com/a/b", "Productive"],
            Tab("""{"processName": "dotnet", "url": "https://www.example.com/a/b?q=1", "documentType": "WebPage:", "isPrivate": false}""",
                "SELECT Name, Document, Status FROM Activity WHERE Document IS NOT NULL")[0]);
        // Only waits for a NonProductive row on the applications timeline; the row itself is not
        // checked further.
        Tab("""{"processName": "dotnet", "url": "https://private.example.org/", "documentType": "WebPage:", "isPrivate": true}""",
            "SELECT 1 FROM Activity a JOIN Timeline t USING (TimelineId) WHERE t.SchemaName = 'ManicTime/Applications' AND Status = 'NonProductive'");

        Do(app, "status");
        Do(app, "click \"For 15 minutes\"");
        Until(() => Log(app, "Off the record until"));
        Thread.Sleep(1500);
        var before = Rows(app, "SELECT count(*), max(EndTime) FROM Activity")[0];
        // Two poll intervals plus a second, so at least one full poll runs while off the record.
        Thread.Sleep(2 * ActivityTracker.PollInterval + TimeSpan.FromSeconds(1));
        Assert.Equal(before, Rows(app, "SELECT count(*), max(EndTime) FROM Activity")[0]);
    }

    [Fact]
    public void TimedOffTheRecordGoesBackOnByItself()
    {
        var updater = new OffTheRecordStateUpdater();
        var states = new List<bool>();
        // The list is locked because the timed change back can arrive on another thread.
        using var _ = updater.Observe().Subscribe(s => { lock (states) states.Add(s.IsOffTheRecord); });
        updater.SetOffTheRecord(true, DateTimeOffset.Now.AddMilliseconds(300));
        Until(() => { lock (states) return states.Count == 3 ? states.ToList() : []; });
        // The first false is the state before SetOffTheRecord; the last false comes once the 300
        // ms end time passes.
        Assert.Equal([false, true, false], states);
    }

    private static void StartTrial(AppProcess app)
    {
        foreach (var command in new[] { "click btnLocalOption", "click rbTrial", "click btnPositive", "click btnPositive" })
            Do(app, command);
    }

    private static void Export(AppProcess app, string path)
    {
        app.Send("save " + path);
        Do(app, "status");
        Do(app, "click menuExport");
        Do(app, "click Export");
    }

    private static List<string> Log(AppProcess app, string text) =>
        Directory.GetFiles(Path.Combine(app.DataDir, "Logs")).SelectMany(f =>
        {
            // FileShare.ReadWrite lets the test read log files the app still has open for writing.
            using var reader = new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd().Split('\n');
        }).Where(l => l.Contains(text)).ToList();

    /// <summary>A user command, retried while what it names is not on screen yet.</summary>
    private static void Do(AppProcess app, string command) => Until(() => app.Send(command) == "ok" ? [1] : new List<int>());

    private static List<T> Until<T>(Func<List<T>> read)
    {
        // read is always tried before the deadline is checked, every 200 ms for up to 20 seconds.
        for (var end = DateTime.UtcNow.AddSeconds(20); ; Thread.Sleep(200))
            if (read() is { Count: > 0 } found) return found;
            else if (DateTime.UtcNow > end) throw new TimeoutException("nothing came");
    }

    private static List<object[]> Rows(AppProcess app, string sql)
    {
        var path = Path.Combine(app.DataDir, TrackingDatabase.FileName);
        // No database yet gives an empty result, so Until keeps waiting.
        if (!File.Exists(path)) return [];
        // Read-only and unpooled, so the connection is really closed on dispose and holds nothing
        // open between reads.
        using var connection = new SqliteConnection($"Data Source={path};Mode=ReadOnly;Pooling=False");
        connection.Open();
        using var command = new SqliteCommand(sql, connection);
        var rows = new List<object[]>();
        try
        {
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
        }
        catch (SqliteException)
        {
            // Not made yet: the tracker creates it at its first poll.
        }
        return rows;
    }
}
