/*
 * Creates a poller for one room, optionally from a latest known offset.
 */
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk.Internal.Api
{
    internal interface IApiClient
    {
        Task<IApiClientRoomPoller> CreateRoomPollerAsync(RoomId roomId, ulong? latestKnownOffset, CancellationToken token);
    }
}
