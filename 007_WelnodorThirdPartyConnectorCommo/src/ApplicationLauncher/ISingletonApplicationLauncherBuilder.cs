/*
 * Fluent contract for configuring a SingletonApplicationLauncher. Each setter returns the builder
 * so calls can be chained, and Build creates the launcher from the collected logger, cleanup mutex
 * name, trace id, startup data, trust check flag and command-line arguments.
 */
using Microsoft.Extensions.Logging;

namespace Welnodor.ThirdPartyConnector.Common.ApplicationLauncher;

public interface ISingletonApplicationLauncherBuilder {
    ISingletonApplicationLauncherBuilder WithLogger(ILogger logger);

    ISingletonApplicationLauncherBuilder SetCleanupMutexName(string cleanupMutexName);

    ISingletonApplicationLauncherBuilder SetTraceId(string traceId);

    ISingletonApplicationLauncherBuilder StreamDataToApplicationOnStart(object data);

    ISingletonApplicationLauncherBuilder SetCheckIsTrustedAssemblyFile(bool value);

    ISingletonApplicationLauncherBuilder AddCommandLineArgument(string commandLineArgument);

    ISingletonApplicationLauncherBuilder StartApplicationInTray();

    ISingletonApplicationLauncherBuilder StartApplicationInLanguage(string languageId);

    SingletonApplicationLauncher Build();
}
