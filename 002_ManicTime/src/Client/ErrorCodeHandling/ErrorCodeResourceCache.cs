namespace ManicTime.Client.ErrorCodeHandling;

public class ErrorCodeResourceCache
{
    public ErrorCodeResource? GetHelp(ErrorCodeFilter filter, string language) => throw new NotImplementedException("issue 5");
}
