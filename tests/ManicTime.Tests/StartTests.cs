using Xunit;

namespace ManicTime.Tests;

/// <summary>Job 1, start: the whole app in its own process (AppProcess).</summary>
public class StartTests
{
    [Fact]
    public void BrokenDeploymentFileShowsAlertAndEnds()
    {
        using var app = new AppProcess("{ \"paths\": ").Start();
        Assert.Contains("\"Failed to load deployment file!\"", app.WaitFor("alert"));
        app.WaitForExit();
    }
}
