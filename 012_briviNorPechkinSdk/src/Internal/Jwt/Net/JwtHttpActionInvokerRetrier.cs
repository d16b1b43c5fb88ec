/*
 * Decides whether a failed request is retried. Only 500, 502, 503 and 504 qualify, for at most six
 * retries per instance, each preceded by a delay that grows linearly.
 */
using briviNor.Pechkin.Sdk.Internal.Threading;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk.Internal.Jwt.Net
{
    [ExcludeFromCodeCoverage]
    internal sealed class JwtHttpActionInvokerRetrier
        : IJwtHttpActionInvokerRetrier
    {
        private const int RETRIES_MAX_COUNT = 6;
        private const int RETRIES_DELAY_BASE_IN_SECONDS = 3;
        private readonly OneTimeSwitch _isDisposed = new OneTimeSwitch();
        private int _retry = 0;

        public void Dispose()
        {
            _isDisposed.TrySet();
        }

        public async Task<bool> NextAsync(HttpStatusCode statusCode, CancellationToken token)
        {
            ThrowIfDisposed();

            if (statusCode == HttpStatusCode.InternalServerError
                || statusCode == HttpStatusCode.BadGateway
                || statusCode == HttpStatusCode.ServiceUnavailable
                || statusCode == HttpStatusCode.GatewayTimeout)
            {
                // After the sixth retry this is false, so every later call returns false.
                if (_retry < RETRIES_MAX_COUNT)
                {
                    _retry++;
                    // The delay is 3 seconds times the retry number, so six retries wait 3, 6, 9,
                    // 12, 15 and 18 seconds, 63 in all. A cancelled token ends the wait with an
                    // exception.
                    await Task.Delay(TimeSpan.FromSeconds(RETRIES_DELAY_BASE_IN_SECONDS * _retry), token).ConfigureAwait(false);
                    return true;
                }
            }
            return false;
        }

        private void ThrowIfDisposed()
        {
            if (_isDisposed.IsSet())
            {
                throw new ObjectDisposedException(nameof(JwtHttpActionInvokerRetrier));
            }
        }
    }
}
