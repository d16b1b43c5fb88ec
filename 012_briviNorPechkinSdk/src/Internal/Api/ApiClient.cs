/*
 * Opens a long-lived poller for one room. It sends a receiving-init request for that room through
 * a new invoker with cookies enabled, using the action URL and timeout from the configuration
 * passed to the constructor. It then hands that same invoker, the poll action and the starting
 * offset to the returned poller.
 */
using briviNor.Pechkin.Sdk.Internal.Api.Requests;
using briviNor.Pechkin.Sdk.Internal.Jwt.Net;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk.Internal.Api
{
    [ExcludeFromCodeCoverage]
    internal sealed class ApiClient
        : IApiClient
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly IJwtHttpActionInvokerFactory _invokerFactory;
        private readonly ActionConfigurationModel _receivingInitActionConfiguration;

        public ApiClient(
            ILoggerFactory loggerFactory,
            IJwtHttpActionInvokerFactory invokerFactory,
            ActionConfigurationModel receivingInitActionConfiguration)
        {
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _invokerFactory = invokerFactory ?? throw new ArgumentNullException(nameof(invokerFactory));
            _receivingInitActionConfiguration = receivingInitActionConfiguration ?? throw new ArgumentNullException(nameof(receivingInitActionConfiguration));
        }

        public async Task<IApiClientRoomPoller> CreateRoomPollerAsync(RoomId roomId, ulong? latestKnownOffset, CancellationToken token)
        {
            if (roomId == null)
            {
                throw new ArgumentNullException(nameof(roomId));
            }

            // On success, the returned poller takes this invoker; if any later step throws, the
            // catch disposes the invoker before rethrowing.
            var invoker = _invokerFactory.Create(true);
            try
            {
                var request = new ReceivingInitRequest
                {
                    Rooms =
                    {
                        new ReceivingInitRequestRoom((string)roomId!, latestKnownOffset)
                    }
                };
                var response = await invoker!.InvokeAsync<ReceivingInitResponse>(request, _receivingInitActionConfiguration.RelativeUrl, _receivingInitActionConfiguration.GetTimeoutAsTimeSpan(), token).ConfigureAwait(false);

                // The request names one room, and Single requires exactly one poll and exactly one
                // room in it. Any other shape throws InvalidOperationException, which also reaches
                // the disposing catch.
                var poll = response!.Polls.Single();
                var offset = poll.Rooms.Single().StartingAtOffset;
                return new ApiClientRoomPoller(_loggerFactory.CreateLogger<ApiClientRoomPoller>(), invoker, roomId, poll.Action, offset);
            }
            catch (Exception)
            {
                invoker?.Dispose();
                throw;
            }
        }
    }
}
