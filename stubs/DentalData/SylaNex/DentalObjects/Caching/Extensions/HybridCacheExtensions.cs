// Stand-in for the CAD host's cache helpers (SylaNex.DentalObjects.Caching.Extensions.HybridCacheExtensions): a failure is cached too, for its own time.
using Microsoft.Extensions.Caching.Hybrid;

namespace SylaNex.DentalObjects.Caching.Extensions
{
    public static class HybridCacheExtensions
    {
        public record Entry<T>(T Value, string Error);

        /// <summary>The cached value, or the factory's; a failure is kept for ttlOnFailure and thrown again until then.</summary>
        public static async Task<T> GetWithFailureSentinelAsync<T>(this HybridCache cache, string key, Func<CancellationToken, Task<T>> factory,
            TimeSpan ttlOnSuccess, TimeSpan ttlOnFailure, CancellationToken cancellationToken)
        {
            var created = false;
            var entry = await cache.GetOrCreateAsync(key, async ct =>
            {
                created = true;
                try
                {
                    return new Entry<T>(await factory(ct).ConfigureAwait(false), null);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    return new Entry<T>(default, ex.Message);
                }
            }, new HybridCacheEntryOptions { Expiration = ttlOnSuccess, LocalCacheExpiration = ttlOnSuccess }, cancellationToken: cancellationToken).ConfigureAwait(false);
            if (entry.Error == null)
                return entry.Value;
            if (created)
                await cache.SetAsync(key, entry, new HybridCacheEntryOptions { Expiration = ttlOnFailure, LocalCacheExpiration = ttlOnFailure }, cancellationToken: cancellationToken).ConfigureAwait(false);
            throw new InvalidOperationException(entry.Error);
        }
    }
}
