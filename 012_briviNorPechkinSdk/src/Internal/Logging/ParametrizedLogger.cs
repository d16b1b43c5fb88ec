/*
 * Decorates an ILogger with fixed key/value pairs, which are pushed as a scope around every log
 * entry and beneath every scope it opens. Instances form a chain: Create and With link a new set
 * of pairs to the existing ones. The merged set is built lazily, once per instance, and later
 * links override earlier keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;

namespace briviNor.Pechkin.Sdk.Internal.Logging
{
    [ExcludeFromCodeCoverage]
    internal sealed class ParametrizedLogger : ILogger
    {
        private readonly ILogger _logger;
        /// <summary>
        /// The previous link, whose pairs are merged before this one's; null at the root.
        /// </summary>
        private readonly ParametrizedLogger _chained;
        private readonly IReadOnlyDictionary<string, object> _args;
        private readonly Lazy<IReadOnlyDictionary<string, object>> _cached;

        private ParametrizedLogger(ILogger logger, ParametrizedLogger chained, (string Key, object Value)[] args)
        {
            _logger = logger;
            _chained = chained;
            // ToDictionary throws ArgumentException if one call repeats a key; repeats across
            // links are allowed and are resolved in FillArgs.
            _args = args?.ToDictionary(p => p.Key, p => p.Value);

            _cached = new Lazy<IReadOnlyDictionary<string, object>>(ConstructArgs);
        }

        public static ParametrizedLogger Create(ILogger logger, params (string Key, object Value)[] args)
        {
            // Unwraps to the inner logger and chains to the existing pairs, so wrappers never nest
            // and each log call opens a single merged scope.
            if (logger is ParametrizedLogger parametrizedLogger)
            {
                return new ParametrizedLogger(parametrizedLogger._logger, parametrizedLogger, args);
            }

            return new ParametrizedLogger(logger, null, args);
        }

        public ParametrizedLogger With(params (string Key, object Value)[] args)
        {
            return new ParametrizedLogger(_logger, this, args);
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            IDisposable argsScope = null;
            IDisposable stateScope = null;

            try
            {
                // The pairs scope is opened first and the state scope second;
                // ParametrizedLoggerScope disposes them in reverse order.
                argsScope = _logger.BeginScope(_cached.Value.AsEnumerable());
                stateScope = _logger.BeginScope(state);

                return new ParametrizedLoggerScope(argsScope, stateScope);
            }
            catch
            {
                // If either BeginScope throws, whatever was already opened is closed before
                // rethrowing.
                stateScope?.Dispose();
                
                argsScope?.Dispose();

                throw;
            }
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            return _logger.IsEnabled(logLevel);
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Skips the extra scope when no link in the chain holds any pairs.
            if (_cached.Value.Count == 0)
            {
                _logger.Log(logLevel, eventId, state, exception, formatter);
            }
            else
            {
                using (_logger.BeginScope(_cached.Value.AsEnumerable()))
                {
                    _logger.Log(logLevel, eventId, state, exception, formatter);
                }
            }
        }

        private IReadOnlyDictionary<string, object> ConstructArgs()
        {
            var args = new Dictionary<string, object>(GetArgsCount());

            FillArgs(args);

            return args;
        }

        private int GetArgsCount()
        {
            return (_chained?.GetArgsCount() ?? 0) + (_args?.Count ?? 0);
        }

        /// <summary>
        /// Fills from the root first: for example, {url: a} followed by With((url, b), (companyId,
        /// c)) merges to {url: b, companyId: c}.
        /// </summary>
        private void FillArgs(IDictionary<string, object> args)
        {
            _chained?.FillArgs(args);

            if (_args != null)
            {
                foreach (var arg in _args)
                {
                    args[arg.Key] = arg.Value;
                }
            }
        }
    }
}
