/*
 * Contract for supplying a JWT, given context about any token already known.
 */
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk
{
    public interface IJwtProvider
    {
        Task<string> GetJwtAsync(IJwtProviderContext context, CancellationToken token);
    }
}
