/*
 * Finds a cached JWT, or tries to refresh one given the currently known JWT.
 */
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk.Internal.Jwt
{
    internal interface IJwtCache
    {
        Task<string> FindJwtAsync(CancellationToken token);

        Task<string> TryRefreshJwtAsync(string knownJwt, CancellationToken token);
    }
}
