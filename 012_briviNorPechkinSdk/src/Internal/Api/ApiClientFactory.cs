/*
 * Builds an API client in two steps. It first calls the home endpoint with SDK and host app
 * metadata, then takes the action configuration named "receiving-init" from the response and
 * passes it to a new ApiClient.
 */
using briviNor.Pechkin.Sdk.Internal.Api.Requests;
using briviNor.Pechkin.Sdk.Internal.Jwt.Net;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk.Internal.Api
{
    internal sealed class ApiClientFactory
        : IApiClientFactory
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly IJwtHttpActionInvokerFactory _invokerFactory;
        private readonly Meta _meta;

        public ApiClientFactory(
            ILoggerFactory loggerFactory,
            IJwtHttpActionInvokerFactory invokerFactory,
            Meta meta)
        {
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _invokerFactory = invokerFactory ?? throw new ArgumentNullException(nameof(invokerFactory));
            _meta = meta ?? throw new ArgumentNullException(nameof(meta));
        }

        public async Task<IApiClient> CreateAsync(CancellationToken token)
        {
            // This cookieless invoker is disposed when the method returns; the returned client
            // makes its own invokers from the same factory.
            using var invoker = _invokerFactory.Create(false);
            var request = new HomeRequest(_meta.SdkName, _meta.SdkVersion)
            {
                HostAppName = _meta.HostAppName,
                HostAppVersion = _meta.HostAppVersion,
            };
            // With no relative URL and no timeout, the request goes to the base URL, and only the
            // caller's token can cancel it.
            var response = await invoker!.InvokeAsync<HomeResponse>(request, token: token).ConfigureAwait(false);
            // Single throws if no action, or more than one, has this name.
            var receivingInitActionConfiguration = response!.Configuration!.Actions!.Single(p => p.Name == "receiving-init");
            return new ApiClient(_loggerFactory, _invokerFactory, receivingInitActionConfiguration!);
        }
    }
}
