using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using Autofac;
using ManicTime.Client.Tracker.EventTracking.Events;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.TimelineCommandGenerators.TimelineFactories;

namespace Plugins.Mac;

/// <summary>Tracker sources without macOS calls, chosen by the setting "fakePlugin.enabled": this process as the active application, no icons.</summary>
public class FakeMacPluginsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<FakeApplicationGroupValueProvider>().As<ApplicationGroupValueProvider>().SingleInstance();
        builder.RegisterType<FakeActiveApplicationSource>().As<IActiveApplicationSource>().SingleInstance();
    }
}

public class FakeActiveApplicationSource : IActiveApplicationSource
{
    public ApplicationChanged? GetActiveApplication()
    {
        using var process = Process.GetCurrentProcess();
        return new ApplicationChanged
        {
            ProcessName = process.ProcessName,
            ProcessPath = Environment.ProcessPath,
            ProcessId = process.Id,
            WindowTitle = string.IsNullOrEmpty(process.MainWindowTitle) ? null : process.MainWindowTitle,
        };
    }
}

/// <summary>No icons; the colour is taken from a hash of the application's path, so each application keeps its own.</summary>
public class FakeApplicationGroupValueProvider : ApplicationGroupValueProvider
{
    public override int Color(ApplicationChanged applicationChanged) =>
        BitConverter.ToInt32(MD5.HashData(Encoding.UTF8.GetBytes(FullPath(applicationChanged)?.ToLowerInvariant() ?? ""))) & 0xFFFFFF;

    public override byte[] Icon16(ApplicationChanged applicationChanged) => null;

    public override byte[] Icon32(ApplicationChanged applicationChanged) => null;
}
