namespace ManicTime.Client;

public class ExceptionInfo
{
    public ErrorCodeInfo? ErrorCodeInfo { get; set; }

    public static ExceptionInfo? Create(Exception? exception) => throw new NotImplementedException("issue 5");
}

public class ErrorCodeInfo
{
    public string ErrorCode { get; set; }
}
