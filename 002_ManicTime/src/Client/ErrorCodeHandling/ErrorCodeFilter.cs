using ManicTime.Client.Licensing;
using Oblatix.ManicTime.Shared.SystemInformation;

namespace ManicTime.Client.ErrorCodeHandling;

/// <summary>What picks an error code's help: the code and the licence type in use (none: null).</summary>
public class ErrorCodeFilter
{
    public string ErrorCode { get; init; }
    public LicenseType? LicenseType { get; init; }

    public static ErrorCodeFilter CreateFromErrorCodeAndClientInfo(ErrorCodeInfo errorCodeInfo, DotnetCoreSystemInfo systemInfo, License license)
        => new() { ErrorCode = errorCodeInfo.ErrorCode, LicenseType = license?.LicenseType };
}
