using System;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared;

/// <summary>
/// Provides a centralized set of utilities for managing logging, related diagnostics, and tracking error information within
/// the application.
/// </summary>
/// <remarks>The LogUtils class exposes a singleton instance and is intended to offer consistent logging
/// behavior across the application. It supports error tracking and enhanced error reporting, making it suitable
/// for scenarios where diagnostic output and error auditing are required. All members are designed for use in
/// multi-platform .NET applications, and the class is not thread-safe.</remarks>
[CLSCompliant(false)]
public class LogUtils
{
    /// <summary>
    /// Gets the shared singleton instance of the log utilities manager for application-wide logging operations.
    /// </summary>
    /// <remarks>Use this instance to access logging and diagnostic utilities throughout the application.</remarks>
    public static LogUtils Instance { get; } = new LogUtils();

    /// <summary>
    /// Counts only calls to SendErrorToRALLEREX that got past the null-logger check; it is never
    /// reset here.
    /// </summary>
    public int ErrorCount { get; private set; }

    /// <summary>
    /// The host's logger factory once Global.Init has run, else null.
    /// </summary>
    public ILoggerFactory? LogFactory => Global.IsInitialized ? Global.LogFactory : null;

    /// <summary>
    /// Logs a critical error message to RALLEREX for marking blame via the specified logger.
    /// </summary>
    /// <remarks>If the logger parameter is null, no action is taken. Exceptions encountered during logging
    /// are suppressed and not propagated to the caller.</remarks>
    /// <param name="logger">The logger instance used to record the critical message. If null, the message will not be logged.</param>
    /// <param name="ex">The exception containing details about the error to log. Cannot be null.</param>
    /// <param name="message">An optional custom message to include with the exception details. If not specified, only the exception information
    /// will be logged.</param>
    public void SendErrorToRALLEREX(ILogger? logger, Exception ex, string? message = null)
    {
        if (logger == null)
        {
            return;
        }
        try
        {
            // Counted before the message is built, so the count still rises if formatting or
            // logging then throws and the exception is swallowed.
            ErrorCount++;
            // With a message, the exception text follows on a new line; without one, the exception
            // text alone is logged.
            message = message != null ? message + Environment.NewLine + ex?.ToString() : ex.ToString();
            // Logged at Critical level so the entry passes any configured minimum level.
            logger.LogCritical(message);
        }
        catch (Exception)
        {
        }
    }
}
