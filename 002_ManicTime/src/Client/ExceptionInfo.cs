namespace ManicTime.Client;

/// <summary>An exception as reported: type, message, stack and inner exceptions, and the first error code found.</summary>
public class ExceptionInfo
{
    /// <summary>The key under which a thrower puts an error code into Exception.Data.</summary>
    public const string ErrorCodeKey = "ErrorCode";

    public string Type { get; set; }
    public string Message { get; set; }
    public string? StackTrace { get; set; }
    public List<ExceptionInfo> InnerExceptions { get; set; } = [];
    public ErrorCodeInfo? ErrorCodeInfo { get; set; }

    public static ExceptionInfo? Create(Exception? exception)
    {
        if (exception == null)
            return null;
        var inner = (exception is AggregateException a ? a.InnerExceptions : [exception.InnerException])
            .Select(Create).OfType<ExceptionInfo>().ToList();
        return new ExceptionInfo
        {
            Type = exception.GetType().FullName!,
            Message = exception.Message,
            StackTrace = exception.StackTrace,
            InnerExceptions = inner,
            ErrorCodeInfo = exception.Data[ErrorCodeKey] is string code
                ? new ErrorCodeInfo { ErrorCode = code }
                : inner.Select(i => i.ErrorCodeInfo).FirstOrDefault(i => i != null)
        };
    }
}

public class ErrorCodeInfo
{
    public string ErrorCode { get; set; }
}
