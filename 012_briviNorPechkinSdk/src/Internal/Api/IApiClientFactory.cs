/*
 * Asynchronously creates an API client, with a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk.Internal.Api
{
    internal interface IApiClientFactory
    {
        Task<IApiClient> CreateAsync(CancellationToken token);
    }
}
