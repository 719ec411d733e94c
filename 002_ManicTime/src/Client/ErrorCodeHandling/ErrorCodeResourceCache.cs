namespace ManicTime.Client.ErrorCodeHandling;

public partial class ErrorCodeResourceCache
{
}
