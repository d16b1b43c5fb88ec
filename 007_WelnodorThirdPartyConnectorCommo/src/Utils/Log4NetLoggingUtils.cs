using log4net;
using log4net.Appender;

namespace Welnodor.ThirdPartyConnector.Common.Utils;

public static class Log4NetLoggingUtils
{
    /// <summary>
    /// Returns the first file appender path that is not blank, or null when there is none.
    /// </summary>
    public static string GetLogFilePath()
    {
        return LogManager
            .GetRepository()
            .GetAppenders()
            .OfType<FileAppender>()
            .Select(appender => appender.File)
            .FirstOrDefault(path => !string.IsNullOrWhiteSpace(path));
    }
}
