using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Shared.Logging;

/// <summary>Sends the host's <see cref="ILogger"/> lines to the application log.</summary>
public sealed class ApplicationLogLoggerProvider : ILoggerProvider
{
    public ILogger CreateLogger(string categoryName) => new Logger(categoryName);

    public void Dispose()
    {
    }

    private sealed class Logger(string category) : ILogger
    {
        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Every level except None is written, Trace and Debug included.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Critical also maps to ERROR. Trace, Debug and Information all go out as INFO.
            var level = logLevel >= LogLevel.Error ? "ERROR" : logLevel == LogLevel.Warning ? "WARN" : "INFO";
            ApplicationLog.Write(level, $"{category}: {formatter(state, exception)}{(exception == null ? "" : Environment.NewLine + exception)}");
        }
    }
}
