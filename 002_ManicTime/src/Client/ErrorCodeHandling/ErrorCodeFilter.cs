using Oblatix.ManicTime.Shared.SystemInformation;

namespace ManicTime.Client.ErrorCodeHandling;

public class ErrorCodeFilter
{
    // license: License.Current (its type is the licensing side's).
    public static ErrorCodeFilter CreateFromErrorCodeAndClientInfo(ErrorCodeInfo errorCodeInfo, DotnetCoreSystemInfo systemInfo, object license)
        => throw new NotImplementedException("issue 5");
}
