using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Microsoft.Extensions.Logging;
using Welnodor.ThirdPartyConnector.Common.Utils;

namespace Welnodor.ThirdPartyConnector.Common.Tests;

public class LoggingTests
{
    [Fact]
    public void Log4NetBridgeWritesToTheConfiguredFileAndNamesIt()
    {
        var logger = Log4NetToMicrosoftExtensionsLoggingLoggerConverter.GetLoggerOfType<LoggingTests>();
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "connector.log");
        var file = new FileAppender { File = path, Layout = new PatternLayout("%level %logger %message%newline") };
        file.ActivateOptions();
        // The appender is attached to the repository of the utils assembly. GetLogFilePath reads
        // from that repository too.
        BasicConfigurator.Configure(LogManager.GetRepository(typeof(Log4NetLoggingUtils).Assembly), file);

        logger.LogWarning("pipe {name} busy", "p1");

        Assert.Equal(path, Log4NetLoggingUtils.GetLogFilePath());
        // Closing flushes the appender and releases the file before it is read.
        file.Close();
        // The placeholder is filled in, and the logger is named by the full name of its type
        // argument.
        Assert.Contains($"WARN {typeof(LoggingTests).FullName} pipe p1 busy", File.ReadAllText(path));
    }
}
