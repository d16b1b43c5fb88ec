/*
 * Combines two logger scopes into one handle; Dispose closes the inner scope before the outer, the
 * reverse of the order in which ParametrizedLogger opened them, and tolerates either being null.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Logging
{
    [ExcludeFromCodeCoverage]
    internal sealed class ParametrizedLoggerScope: IDisposable
    {
        private readonly IDisposable _outer;
        private readonly IDisposable _inner;

        public ParametrizedLoggerScope(IDisposable outer, IDisposable inner)
        {
            _outer = outer;
            _inner = inner;
        }

        public void Dispose()
        {
            _inner?.Dispose();
            _outer?.Dispose();
        }
    }
}
