/*
 * Polls one room through a JWT-aware HTTP invoker and keeps the room's read position between
 * calls. The constructor sets the starting offset. Each public PollAsync sends a one-room poll
 * request at the current offset to the configured relative URL with the configured timeout. When
 * messages come back, it moves the offset to the last message's offset. Dispose runs once, guarded
 * by a one-time switch, and disposes the invoker passed in, so the poller owns that invoker.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using briviNor.Pechkin.Sdk.Internal.Api.Requests;
using briviNor.Pechkin.Sdk.Internal.Jwt.Net;
using briviNor.Pechkin.Sdk.Internal.Threading;
using Microsoft.Extensions.Logging;

namespace briviNor.Pechkin.Sdk.Internal.Api
{
    [ExcludeFromCodeCoverage]
    internal sealed class ApiClientRoomPoller : IApiClientRoomPoller
    {
        #region Fields

        private readonly ILogger<ApiClientRoomPoller> _logger;
        private readonly IJwtHttpActionInvoker _invoker;
        private readonly RoomId _roomId;
        private readonly ActionConfigurationModel _receivingPollActionConfiguration;
        /// <summary>
        /// Offset sent with the next poll; it starts at the constructor value and changes only in
        /// the public PollAsync.
        /// </summary>
        private ulong _offset;

        private readonly OneTimeSwitch _isDisposed = new OneTimeSwitch();

        #endregion

        public ApiClientRoomPoller(
            ILogger<ApiClientRoomPoller> logger,
            IJwtHttpActionInvoker invoker,
            RoomId roomId,
            ActionConfigurationModel receivingPollActionConfiguration,
            ulong startingAtOffset)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _invoker = invoker ?? throw new ArgumentNullException(nameof(invoker));
            _roomId = roomId ?? throw new ArgumentNullException(nameof(roomId));
            _receivingPollActionConfiguration = receivingPollActionConfiguration ?? throw new ArgumentNullException(
                nameof(receivingPollActionConfiguration)
            );
            _offset = startingAtOffset;
        }

        public RoomId RoomId => _roomId;

        public void Dispose()
        {
            if (!_isDisposed.TrySet()) return;
            _invoker?.Dispose();
        }

        public async Task<ReceivingPollResponseRoom> PollAsync(CancellationToken token)
        {
            using (_logger.BeginScope(new {_offset}))
                _logger.LogDebug("Poll is being executed.");
            var result = await PollAsync(_offset, token).ConfigureAwait(false);
            // Messages at offsets 5, 6 and 7 set the next request offset to 7 as is, with no
            // increment; an empty list keeps the old value.
            if (result.Messages.Count > 0)
                _offset = result.Messages.Last().Offset;
            using (_logger.BeginScope(new
            {
                _offset,
                _messagesCount = result.Messages.Count
            }))
                _logger.LogDebug("Poll has been executed.");
            return result;
        }

        private async Task<ReceivingPollResponseRoom> PollAsync(ulong offset, CancellationToken token)
        {
            var request = new ReceivingPollRequest();
            request.Rooms.Add(new ReceivingPollRequestRoom((string)_roomId, offset));
            var response = await _invoker.InvokeAsync<ReceivingPollResponse>(
                request,
                _receivingPollActionConfiguration.RelativeUrl,
                _receivingPollActionConfiguration.GetTimeoutAsTimeSpan(),
                token
            ).ConfigureAwait(false);
            // Single throws unless the response holds exactly one room, which matches the one room
            // put in the request.
            return response.Rooms.Single();
        }
    }
}
