// Stand-in for Microsoft.Extensions.Logging.Log4NetLoggingEventFactory: builds the log4net event of a log call, with the scopes as properties.
using log4net.Core;

namespace Microsoft.Extensions.Logging
{
    public class Log4NetLoggingEventFactory
    {
        public virtual LoggingEvent CreateLoggingEvent<TState>(ILogger logger, log4net.Core.ILogger target, LogLevel logLevel, TState state, Exception exception, Func<TState, Exception, string> formatter, IExternalScopeProvider scopeProvider)
        {
            var loggingEvent = new LoggingEvent(typeof(Log4NetLoggingEventFactory), target.Repository, target.Name, ToLevel(logLevel), formatter(state, exception), exception);
            if (scopeProvider != null)
                EnrichWithScopes(loggingEvent, scopeProvider);
            return loggingEvent;
        }

        /// <summary>Each scope's key/value pairs become event properties; other scopes are joined into the "scope" property.</summary>
        protected virtual void EnrichWithScopes(LoggingEvent loggingEvent, IExternalScopeProvider scopeProvider)
        {
            var texts = new List<string>();
            scopeProvider.ForEachScope((scope, _) =>
            {
                if (scope is IEnumerable<KeyValuePair<string, object>> pairs)
                    foreach (var (key, value) in pairs)
                        loggingEvent.Properties[key] = value;
                else if (scope is IEnumerable<KeyValuePair<string, string>> stringPairs)
                    foreach (var (key, value) in stringPairs)
                        loggingEvent.Properties[key] = value;
                else if (scope != null)
                    texts.Add(scope.ToString());
            }, (object)null);
            if (texts.Count > 0)
                loggingEvent.Properties["scope"] = string.Join(" => ", texts);
        }

        private static Level ToLevel(LogLevel logLevel) => logLevel switch
        {
            LogLevel.Trace => Level.Trace,
            LogLevel.Debug => Level.Debug,
            LogLevel.Information => Level.Info,
            LogLevel.Warning => Level.Warn,
            LogLevel.Error => Level.Error,
            LogLevel.Critical => Level.Fatal,
            _ => Level.Off,
        };
    }
}
