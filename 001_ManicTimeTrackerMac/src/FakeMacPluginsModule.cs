using Autofac;

namespace Plugins.Mac;

/// <summary>Stand-in tracker sources, chosen by the setting "fakePlugin.enabled"; they come with issue 4.</summary>
public class FakeMacPluginsModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
    }
}
