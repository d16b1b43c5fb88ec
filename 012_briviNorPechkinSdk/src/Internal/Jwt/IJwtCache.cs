/*
 * Contract for a shared JWT store: read the current token, or replace one that was rejected.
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
