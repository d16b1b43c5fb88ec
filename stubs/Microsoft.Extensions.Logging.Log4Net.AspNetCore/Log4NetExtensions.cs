// Stand-in for Microsoft.Extensions.Logging.Log4NetExtensions: registers the log4net logger provider.
using log4net;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.Logging
{
    public static class Log4NetExtensions
    {
        public static ILoggingBuilder AddLog4Net(this ILoggingBuilder builder, Log4NetProviderOptions options)
        {
            // The library reads the log4net config file; this stub configures console output.
            if (!options.ExternalConfigurationSetup)
                log4net.Config.BasicConfigurator.Configure(LogManager.GetRepository(typeof(Log4NetExtensions).Assembly));
            builder.Services.AddSingleton<ILoggerProvider>(new Log4NetProvider(options));
            return builder;
        }

        private sealed class Log4NetProvider(Log4NetProviderOptions options) : ILoggerProvider, ISupportExternalScope
        {
            private IExternalScopeProvider _scopeProvider = new LoggerExternalScopeProvider();

            public ILogger CreateLogger(string categoryName) =>
                new Log4NetLogger(LogManager.GetLogger(typeof(Log4NetExtensions).Assembly, categoryName).Logger, options.LoggingEventFactory, () => _scopeProvider);

            public void SetScopeProvider(IExternalScopeProvider scopeProvider) => _scopeProvider = scopeProvider;

            public void Dispose()
            {
            }
        }

        private sealed class Log4NetLogger(log4net.Core.ILogger target, Log4NetLoggingEventFactory factory, Func<IExternalScopeProvider> scopes) : ILogger
        {
            public IDisposable BeginScope<TState>(TState state) where TState : notnull => scopes().Push(state);

            /// <summary>
            /// Ignores log4net levels, unlike the library.
            /// </summary>
            public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                if (IsEnabled(logLevel))
                    target.Log(factory.CreateLoggingEvent(this, target, logLevel, state, exception, formatter, scopes()));
            }
        }
    }
}
