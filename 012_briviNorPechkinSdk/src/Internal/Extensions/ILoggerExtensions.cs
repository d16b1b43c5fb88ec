/*
 * Wraps a logger in a ParametrizedLogger carrying name and value pairs. The single-pair overload
 * forwards to the params overload as a one-element array.
 */
using briviNor.Pechkin.Sdk.Internal.Logging;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Extensions
{
    [ExcludeFromCodeCoverage]
    internal static class ILoggerExtensions
    {
        public static ParametrizedLogger With(this ILogger self, string name, object value)
        {
            return self.With((name, value));
        }

        public static ParametrizedLogger With(this ILogger self, params (string, object)[] args)
        {
            return ParametrizedLogger.Create(self, args);
        }
    }
}
