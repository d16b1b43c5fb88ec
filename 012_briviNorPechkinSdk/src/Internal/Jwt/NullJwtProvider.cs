/*
 * Singleton provider that always yields a null JWT; Client.Builder uses it when no provider is
 * configured, and JwtCache then caches that null.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Jwt
{
    [ExcludeFromCodeCoverage]
    internal sealed class NullJwtProvider : IJwtProvider
    {
        public static readonly NullJwtProvider Instance = new NullJwtProvider();

        private NullJwtProvider()
        {
        }

        public Task<string> GetJwtAsync(IJwtProviderContext context, CancellationToken token)
        {
            return Task.FromResult<string>(null);
        }
    }
}
