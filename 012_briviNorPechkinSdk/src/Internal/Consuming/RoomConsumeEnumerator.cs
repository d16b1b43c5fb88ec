/*
 * Pulls messages for one room and hands each to a caller-supplied consume callback. MoveNextAsync
 * serves messages from the last polled batch. Once that batch is used up, it polls the network
 * until a non-empty batch arrives, creating the API client and room poller on first need.
 * ConsumeAsync acts on the message MoveNextAsync last moved to, awaits the callback and returns
 * that message's offset. Dispose releases the batch enumerator and the poller.
 */
using briviNor.Pechkin.Sdk.Internal.Api;
using briviNor.Pechkin.Sdk.Internal.Api.Requests;
using briviNor.Pechkin.Sdk.Internal.Extensions;
using briviNor.Pechkin.Sdk.Internal.Threading;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk.Internal.Consuming
{
    internal sealed class RoomConsumeEnumerator
        : IRoomConsumeEnumerator
    {
        private readonly ILogger<RoomConsumeEnumerator> _logger;
        private readonly IApiClientFactory _apiClientFactory;
        private readonly IConsumeContextFactory _consumeContextFactory;
        private readonly ConsumeArgs _args;
        /// <summary>
        /// Null until the first network fetch, then reused for every later poll.
        /// </summary>
        private IApiClientRoomPoller? _roomPoller;
        private IEnumerator<ReceivingPollResponseRoomMessage>? _messagesEnumerator;
        private readonly OneTimeSwitch _isDisposed = new OneTimeSwitch();

        public RoomConsumeEnumerator(
            ILogger<RoomConsumeEnumerator> logger,
            IApiClientFactory apiClientFactory,
            IConsumeContextFactory consumeContextFactory,
            ConsumeArgs args)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _apiClientFactory = apiClientFactory ?? throw new ArgumentNullException(nameof(apiClientFactory));
            _consumeContextFactory = consumeContextFactory ?? throw new ArgumentNullException(nameof(consumeContextFactory));
            _args = args ?? throw new ArgumentNullException(nameof(args));
        }

        public void Dispose()
        {
            // TrySet lets only the first Dispose call release resources, so repeated calls do
            // nothing.
            if (_isDisposed.TrySet())
            {
                _logger.LogDebug("Disposing...");
                _messagesEnumerator?.Dispose();
                _roomPoller?.Dispose();
                _logger.LogDebug("Disposed.");
            }
        }

        public async Task<bool> MoveNextAsync(CancellationToken token)
        {
            ThrowIfDisposed();

            // Every log line in this call carries the room id through the logger scope.
            using var _ = _logger.BeginScope(new { _args.RoomId });
            try
            {
                token.ThrowIfCancellationRequested();
                _logger.LogDebug("Next message requested.");

                // With a batch of three messages, the first call is served through the poll loop
                // below and the next two from here. The fourth call finds the batch exhausted and
                // polls again.
                if (_messagesEnumerator != null && _messagesEnumerator.MoveNext())
                {
                    _logger.LogDebug("Next message request has been served from buffer.");
                    return true;
                }

                _logger.LogDebug("Next message request is being served from network.");
                if (_roomPoller == null)
                {
                    _logger.LogDebug("Poller is being initialized.");
                    var apiClient = await _apiClientFactory.CreateAsync(token).ConfigureAwait(false);
                    // The poller starts from the latest known offset in the arguments, which may
                    // be null.
                    _roomPoller = await apiClient!.CreateRoomPollerAsync(_args.RoomId, _args.LatestKnownOffset, token).ConfigureAwait(false);
                    _logger.LogDebug("Poller has been initialized.");
                }
                // Empty batches lead straight to another poll, so this call returns true only once
                // a message is available. Otherwise an exception or cancellation ends it.
                do
                {
                    var roomPollResult = await _roomPoller!.PollAsync(token).ConfigureAwait(false);

                    // The optional heartbeat runs after every poll, including polls with empty
                    // batches, and must return a non-null task.
                    if (_args.HeartBeat != null)
                    {
                        var heartBeatTask = _args.HeartBeat(token);
                        if (heartBeatTask == null)
                        {
                            throw new InvalidOperationException("Heart beat function returned null instead of task.");
                        }
                        await heartBeatTask!;
                    }

                    _messagesEnumerator = roomPollResult.Messages.GetEnumerator();
                }
                while (!_messagesEnumerator.MoveNext());

                _logger.LogDebug("Buffer has been filled with a new batch of messages.");
                _logger.LogDebug("Next message request has been served from network.");
                return true;
            }
            catch (OperationCanceledException exception) when (token.IsCancellationRequested)
            {
                // Cancellation counts as the end of enumeration only when the caller's token was
                // cancelled; an OperationCanceledException from any other source propagates.
                _logger.LogDebug(exception, "There was an exception during enumerator movement termination.");
                return false;
            }
        }

        public async Task<ulong> ConsumeAsync(CancellationToken token)
        {
            ThrowIfDisposed();

            if (_messagesEnumerator == null)
            {
                throw new InvalidOperationException("MoveNextAsync must be invoked first.");
            }

            var message = _messagesEnumerator.Current;

            using var _ = _logger.BeginScope(new { _args.RoomId, message.Offset });

            _logger.LogDebug("Current message consumption requested.");
            // The value becomes a JSON string, or null when absent, and the message is tagged with
            // this enumerator's room id.
            var context = _consumeContextFactory.Create(new Message.Builder().WithRoomId(_args.RoomId).WithValue(message.Value?.ToJsonString()).Build(), message.Offset);

            var task = _args.Consume!(context, token);
            if (task == null)
            {
                throw new InvalidOperationException("Consuming logic returned null task.");
            }

            // A failed callback is logged and rethrown, so no offset is returned for that message.
            try
            {
                await task!.ConfigureAwait(false);
                _logger.LogDebug("Current message consumption succeeded.");
            }
            catch (Exception exception)
            {
                _logger.LogDebug(exception, "Current message consumption failed.");
                throw;
            }

            return message.Offset;
        }

        private void ThrowIfDisposed()
        {
            if (_isDisposed.IsSet())
            {
                throw new ObjectDisposedException(nameof(RoomConsumeEnumerator));
            }
        }
    }
}
