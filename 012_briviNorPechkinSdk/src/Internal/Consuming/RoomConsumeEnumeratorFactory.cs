/*
 * Creates one RoomConsumeEnumerator per set of consume arguments. Each gets its own typed logger,
 * while all of them share the API client factory and the consume context factory.
 */
using briviNor.Pechkin.Sdk.Internal.Api;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Consuming
{
    [ExcludeFromCodeCoverage]
    internal sealed class RoomConsumeEnumeratorFactory
        : IRoomConsumeEnumeratorFactory
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly IApiClientFactory _apiClientFactory;
        private readonly IConsumeContextFactory _consumeContextFactory;

        public RoomConsumeEnumeratorFactory(
            ILoggerFactory loggerFactory,
            IApiClientFactory apiClientFactory,
            IConsumeContextFactory consumeContextFactory)
        {
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _apiClientFactory = apiClientFactory ?? throw new ArgumentNullException(nameof(apiClientFactory));
            _consumeContextFactory = consumeContextFactory ?? throw new ArgumentNullException(nameof(consumeContextFactory));
        }

        /// <summary>
        /// No state is kept between calls, so enumerators for different arguments share only the
        /// injected factories. A null args is rejected by the enumerator's constructor, not here.
        /// </summary>
        public IRoomConsumeEnumerator Create(ConsumeArgs args)
        {
            return new RoomConsumeEnumerator(
                _loggerFactory.CreateLogger<RoomConsumeEnumerator>(),
                _apiClientFactory,
                _consumeContextFactory,
                args);
        }
    }
}
