/*
 * Disposable enumerator for one room: MoveNextAsync returns a bool, and ConsumeAsync returns a
 * ulong; both can be cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk.Internal.Consuming
{
    internal interface IRoomConsumeEnumerator : IDisposable
    {
        Task<bool> MoveNextAsync(CancellationToken token);

        Task<ulong> ConsumeAsync(CancellationToken token);
    }
}
