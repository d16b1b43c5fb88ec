/*
 * Disposable poller bound to one room; each PollAsync returns that room's part of a poll response.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using briviNor.Pechkin.Sdk.Internal.Api.Requests;

namespace briviNor.Pechkin.Sdk.Internal.Api
{
    internal interface IApiClientRoomPoller : IDisposable
    {
        RoomId RoomId { get; }

        Task<ReceivingPollResponseRoom> PollAsync(CancellationToken token);
    }
}
