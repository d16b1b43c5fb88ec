/*
 * Contract for asynchronously getting a JWT string from a context, with cancellation.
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
