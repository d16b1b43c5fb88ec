/*
 * Disposable invoker that sends a request object and returns a TResponse reference type. The URL,
 * timeout and token are optional and default to null, null and default.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk.Internal.Jwt.Net
{
    internal interface IJwtHttpActionInvoker : IDisposable
    {
        Task<TResponse> InvokeAsync<TResponse>(
            object request,
            string relativeUrl = null,
            TimeSpan? timeout = null,
            CancellationToken token = default
        ) where TResponse : class;
    }
}
