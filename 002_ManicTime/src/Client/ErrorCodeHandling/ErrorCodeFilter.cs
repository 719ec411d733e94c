using Oblatix.ManicTime.Shared.SystemInformation;

namespace ManicTime.Client.ErrorCodeHandling;

public class ErrorCodeFilter
{
    public static ErrorCodeFilter CreateFromErrorCodeAndClientInfo(ErrorCodeInfo errorCodeInfo, DotnetCoreSystemInfo systemInfo, License license)
        => throw new NotImplementedException("issue 5");
}
