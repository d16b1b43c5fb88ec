/*
 * Caches one JWT per client and runs provider calls one at a time behind an AsyncLock.
 * FindJwtAsync fetches on first use and afterwards serves the stored value. TryRefreshJwtAsync
 * replaces the token only if it still equals the caller's stale copy, so concurrent callers
 * reporting the same rejected token cause a single provider call. Dispose releases the lock's
 * semaphore.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using briviNor.Pechkin.Sdk.Internal.Threading;

namespace briviNor.Pechkin.Sdk.Internal.Jwt
{
    internal sealed class JwtCache : IJwtCache, IDisposable
    {
        private readonly AsyncLock _sync = new AsyncLock();
        private readonly IJwtProvider _jwtProvider;

        /// <summary>
        /// Set only after the provider returns, so a throwing provider leaves it false and the next
        /// call retries the fetch.
        /// </summary>
        private bool _wasRefreshedAtLeastOnce;
        private string _jwt;

        public JwtCache(IJwtProvider jwtProvider)
        {
            _jwtProvider = jwtProvider ?? throw new ArgumentNullException(nameof(jwtProvider));
        }

        public void Dispose()
        {
            _sync?.Dispose();
        }

        /// <summary>
        /// Double-checked: the flag is read again under the lock, so callers queued behind the
        /// first fetch reuse its result; a null JWT is cached like any other value.
        /// </summary>
        public async Task<string> FindJwtAsync(CancellationToken token)
        {
            if (_wasRefreshedAtLeastOnce == false)
            {
                using (await _sync.LockAsync(token).ConfigureAwait(false))
                {
                    if (_wasRefreshedAtLeastOnce == false)
                    {
                        _jwt = await RefreshInternalAsync(null, token).ConfigureAwait(false);
                    }
                }
            }
            
            return _jwt;
        }

        public async Task<string> TryRefreshJwtAsync(string knownJwt, CancellationToken token)
        {
            string jwt = _jwt;

            // Example: A and B both hold "x"; A refreshes it to "y"; B then finds "y" under the
            // lock, skips the provider and returns "y".
            if (jwt == knownJwt)
            {
                using (await _sync.LockAsync(token).ConfigureAwait(false))
                {
                    jwt = _jwt;
                        
                    if (jwt == knownJwt)
                    {
                        jwt = _jwt = await RefreshInternalAsync(knownJwt, token).ConfigureAwait(false);
                    }
                }
            }

            return jwt;
        }

        private async Task<string> RefreshInternalAsync(string knownJwt, CancellationToken token)
        {
            var context = new JwtProviderContext(knownJwt);

            string jwt = await _jwtProvider.GetJwtAsync(context, token).ConfigureAwait(false);

            _wasRefreshedAtLeastOnce = true;

            return jwt;
        }
    }
}
