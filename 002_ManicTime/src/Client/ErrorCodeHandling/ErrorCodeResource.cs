namespace ManicTime.Client.ErrorCodeHandling;

public partial class ErrorCodeResource
{
}
