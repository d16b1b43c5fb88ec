using log4net.Appender;
using log4net.Repository.Hierarchy;
using Microsoft.Extensions.Logging;

namespace Welnodor.ThirdPartyConnector.Common.Utils;

/// <summary>
/// Converts a Log4Net logger to a Microsoft.Extensions.Logging.ILogger logger.
/// </summary>
public class Log4NetToMicrosoftExtensionsLoggingLoggerConverter
{
    /// <summary>
    /// The logger factory backed by log4net which provides the loggers returned by GetLoggerOfType().
    /// </summary>
    private static readonly LoggerFactory _log4netLoggerFactory;

    /// <summary>
    /// This static constructor initializes the _log4netLoggerFactory
    /// </summary>
    static Log4NetToMicrosoftExtensionsLoggingLoggerConverter()
    {
        // ExternalConfigurationSetup = true tells the log4net provider not to load a configuration
        // file itself, so log4net must already be configured elsewhere before these loggers write
        // anything.
        _log4netLoggerFactory = new LoggerFactory();
        _log4netLoggerFactory.AddLog4Net(new Log4NetProviderOptions { ExternalConfigurationSetup = true });
    }

    /// <summary>
    /// Returns a new logger instance of the given type.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static ILogger GetLoggerOfType<T>()
    {
        return _log4netLoggerFactory.CreateLogger<T>();
    }
}
