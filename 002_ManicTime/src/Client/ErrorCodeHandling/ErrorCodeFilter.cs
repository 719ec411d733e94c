namespace ManicTime.Client.ErrorCodeHandling;

public static partial class ErrorCodeFilter
{
}
