using ManicTime.Client;
using ManicTime.Client.ErrorCodeHandling;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.SystemInformation;
using Xunit;

namespace ManicTime.Tests;

/// <summary>Issue 5: the popup and its small windows.</summary>
public class PopupTests
{
    /// <summary>ErrorService's choice: an error code with help (ErrorCodes.json) gets the nice window, any other the send-error window.</summary>
    [Fact]
    public void KnownErrorCodeHasHelp()
    {
        var settings = new GlobalAppSettings();
        settings.Defaults = settings.Defaults.Update("paths.dataDir", Path.GetTempPath()).Update(ErrorCodeResourceCache.HelpUrlKey, "http://127.0.0.1:1/help/");
        var cache = new ErrorCodeResourceCache(settings);
        var systemInfo = new DotnetCoreSystemInfo(DateTimeOffset.Now, [], "u", "m", "");
        ErrorCodeResource Help(string code)
        {
            var exception = new Exception("outer", new Exception("inner") { Data = { [ExceptionInfo.ErrorCodeKey] = code } });
            var info = ExceptionInfo.Create(new AggregateException(exception))!;
            return cache.GetHelp(ErrorCodeFilter.CreateFromErrorCodeAndClientInfo(info.ErrorCodeInfo!, systemInfo, null), "en");
        }

        Assert.Equal("http://127.0.0.1:1/help/server-version", Help("ServerVersionNotSupported")!.HelpUrl);
        Assert.Null(Help("NoSuchCode"));
        Assert.Null(ExceptionInfo.Create(new Exception())!.ErrorCodeInfo);
    }
}
