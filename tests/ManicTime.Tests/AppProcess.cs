using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Each whole-app test runs its own app process; one at a time, so they neither share the machine's two cores nor the browser plug-in's ports.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ManicTime.Tests;

/// <summary>
/// The whole app in a process of its own, in a temporary folder &lt;Folder&gt; (/tmp/mt-XXXXXX): the app folder is
/// &lt;Folder&gt;/a/b/c (the built app's ManicTime.dll copied, which fixes AppContext.BaseDirectory there; the rest linked), so the
/// deployment file &lt;Folder&gt;/ManicTimeTrackerSettings.json is three folders above it. The child's TMPDIR (where the tracker's
/// unix socket goes: IpcDomainSocketsPath) and HOME (~/Library) are inside &lt;Folder&gt;, so runs share nothing.
/// Commands go to the stand-in user on the app's standard input (syntax: stubs/MacOS/User.cs); stdout and stderr lines are collected.
/// </summary>
internal sealed class AppProcess : IDisposable
{
    const string User = "[user] ";
    static readonly string BuiltApp = typeof(AppProcess).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "AppDir").Value!;
    readonly List<string> _lines = new();
    readonly bool _ownsFolder;
    Process _process;

    /// <param name="deployment">The deployment file: an object or JSON text, merged over the defaults (paths.dataDir = DataDir,
    /// fakePlugin.enabled = true); text that does not parse is written as it is.</param>
    public AppProcess(object deployment = null)
    {
        _ownsFolder = true;
        Folder = Directory.CreateTempSubdirectory("mt-").FullName;
        Directory.CreateDirectory(AppDir);
        Directory.CreateDirectory(Path.Combine(Folder, "home"));
        foreach (var entry in new DirectoryInfo(BuiltApp).EnumerateFileSystemInfos())
        {
            var link = Path.Combine(AppDir, entry.Name);
            if (entry.Name == "ManicTime.dll") File.Copy(entry.FullName, link);
            else if (entry is DirectoryInfo) Directory.CreateSymbolicLink(link, entry.FullName);
            else File.CreateSymbolicLink(link, entry.FullName);
        }
        var settings = JObject.FromObject(new { paths = new { dataDir = DataDir }, fakePlugin = new { enabled = true } });
        string text;
        try
        {
            settings.Merge(deployment is string s ? JObject.Parse(s) : JObject.FromObject(deployment ?? new { }), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            text = settings.ToString();
        }
        catch (JsonReaderException) { text = (string)deployment; }
        File.WriteAllText(DeploymentFile, text);
    }

    AppProcess(string folder) => Folder = folder;

    public string Folder { get; }
    public string AppDir => Path.Combine(Folder, "a", "b", "c");
    public string DataDir => Path.Combine(Folder, "data");
    public string DeploymentFile => Path.Combine(Folder, "ManicTimeTrackerSettings.json");
    public string[] Output { get { lock (_lines) return _lines.ToArray(); } }

    /// <summary>Another app process in the same folder, as a second start of the same installation (its Dispose leaves the folder).</summary>
    public AppProcess Another() => new(Folder);

    /// <summary>Starts `dotnet &lt;AppDir&gt;/ManicTime.dll args` (again, after an earlier run ended: the output starts over).</summary>
    public AppProcess Start(params string[] args)
    {
        var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Folder,
        };
        info.ArgumentList.Add(Path.Combine(AppDir, "ManicTime.dll"));
        foreach (var a in args) info.ArgumentList.Add(a);
        info.Environment["TMPDIR"] = Folder + "/";
        info.Environment["HOME"] = Path.Combine(Folder, "home");
        lock (_lines) _lines.Clear();
        _process?.Dispose();
        _process = new Process { StartInfo = info };
        _process.OutputDataReceived += Collect;
        _process.ErrorDataReceived += Collect;
        _process.Start();
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        return this;
    }

    void Collect(object sender, DataReceivedEventArgs e)
    {
        if (e.Data == null) return;
        lock (_lines)
        {
            _lines.Add(e.Data);
            Monitor.PulseAll(_lines);
        }
    }

    /// <summary>Sends a stand-in user command and returns its answer ("ok", "error: …", or the first line of a dump).</summary>
    public string Send(string command)
    {
        int from;
        lock (_lines) from = _lines.Count;
        _process.StandardInput.WriteLine(command);
        lock (_lines) return _lines[Await(from, l => l.StartsWith(User), null, command)][User.Length..];
    }

    /// <summary>Clicks the status item, which comes once the start-up services have started (tries for ~10 s); returns the last answer.</summary>
    public string ClickStatusItem()
    {
        var answer = "";
        for (var i = 0; i < 100 && (answer = Send("status")) != "ok"; i++)
            Thread.Sleep(100);
        return answer;
    }

    /// <summary>The first output line (stdout or stderr, since the start) containing the text.</summary>
    public string WaitFor(string text, TimeSpan? timeout = null)
    {
        lock (_lines) return _lines[Await(0, l => l.Contains(text), timeout, text)];
    }

    /// <summary>Dumps until a visible line has the text, or with present false until none has (the app's steps run in the background); after ~10 s the last dump.</summary>
    public IReadOnlyList<string> DumpUntil(string text, bool present = true)
    {
        for (var i = 0; ; i++)
        {
            var dump = Dump();
            if (dump.Any(l => l.Contains(text)) == present || i == 100)
                return dump;
            Thread.Sleep(100);
        }
    }

    /// <summary>The `dump` lines, without the closing "end dump".</summary>
    public IReadOnlyList<string> Dump()
    {
        int from;
        lock (_lines) from = _lines.Count;
        Send("dump");
        lock (_lines)
        {
            var end = Await(from, l => l == User + "end dump", null, "end dump");
            return _lines.Skip(from).Take(end - from).Where(l => l.StartsWith(User)).Select(l => l[User.Length..]).ToList();
        }
    }

    int Await(int from, Predicate<string> match, TimeSpan? timeout, string what)
    {
        var end = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(30));
        lock (_lines)
            while (true)
            {
                var i = _lines.FindIndex(from, match);
                if (i >= 0) return i;
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) throw new TimeoutException($"no output line for '{what}'; the app wrote:\n{string.Join("\n", _lines)}");
                Monitor.Wait(_lines, left);
            }
    }

    /// <summary>Waits for the app to end by itself; returns its exit code.</summary>
    public int WaitForExit(TimeSpan? timeout = null)
    {
        if (!_process.WaitForExit(timeout ?? TimeSpan.FromSeconds(30)))
            throw new TimeoutException($"the app did not end; it wrote:\n{string.Join("\n", Output)}");
        _process.WaitForExit();
        return _process.ExitCode;
    }

    [DllImport("libc", SetLastError = true)]
    static extern int kill(int pid, int sig);

    /// <summary>SIGTERM (as a logout), then waits for the app to end; returns its exit code.</summary>
    public int Stop(TimeSpan? timeout = null)
    {
        if (!_process.HasExited) kill(_process.Id, 15);
        return WaitForExit(timeout);
    }

    public void Dispose()
    {
        if (_process is { HasExited: false })
        {
            _process.Kill(true);
            _process.WaitForExit();
        }
        _process?.Dispose();
        if (_ownsFolder) Directory.Delete(Folder, true);
    }
}
