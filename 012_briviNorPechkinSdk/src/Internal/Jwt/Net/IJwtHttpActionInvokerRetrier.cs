/*
 * Disposable retry policy: NextAsync takes an HTTP status code and returns a bool, with
 * cancellation.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk.Internal.Jwt.Net
{
    internal interface IJwtHttpActionInvokerRetrier : IDisposable
    {
        Task<bool> NextAsync(HttpStatusCode statusCode, CancellationToken token);
    }
}
