/*
 * Sends JSON POST requests to actions under a base URL, authenticated with a cached JWT, and
 * deserializes the response. InvokeAsync builds the URL, the camel-case body and a cancellation
 * linked to the optional timeout. The retry loop reads the JWT from the cache, sends, refreshes
 * the JWT on a 401, and asks a per-call retrier whether to repeat other failures. A final failing
 * status from a fixed set of client errors is mapped to SDK exceptions. The invoker owns its
 * HttpClient and disposes it.
 */
using briviNor.Pechkin.Sdk.Exceptions;
using briviNor.Pechkin.Sdk.Internal;
using briviNor.Pechkin.Sdk.Internal.Extensions;
using briviNor.Pechkin.Sdk.Internal.Threading;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace briviNor.Pechkin.Sdk.Internal.Jwt.Net
{
    internal sealed class JwtHttpActionInvoker
        : IJwtHttpActionInvoker
    {
        private readonly ILogger<JwtHttpActionInvoker> _logger;
        private readonly HttpClient _httpClient;
        private readonly IJwtCache _jwtCache;
        private readonly IJwtHttpActionInvokerRetrierFactory _retrierFactory;
        private readonly JwtHttpBaseUrl _baseUrl;
        private readonly string? _sdkName;
        private readonly string? _sdkVersion;
        private readonly string _encodedCompanyId;

        public JwtHttpActionInvoker(
            ILogger<JwtHttpActionInvoker> logger,
            HttpClient httpClient,
            IJwtCache jwtCache,
            IJwtHttpActionInvokerRetrierFactory retrierFactory,
            JwtHttpBaseUrl baseUrl,
            string? sdkName,
            string? sdkVersion,
            string companyId)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            _jwtCache = jwtCache ?? throw new ArgumentNullException(nameof(jwtCache));
            _retrierFactory = retrierFactory ?? throw new ArgumentNullException(nameof(retrierFactory));
            _baseUrl = baseUrl ?? throw new ArgumentNullException(nameof(baseUrl));
            _sdkName = sdkName;
            _sdkVersion = sdkVersion;
            // The company id is URL-encoded once here and added as a query parameter to every
            // request URL.
            _encodedCompanyId = WebUtility.UrlEncode(companyId);
        }

        public void Dispose()
        {
            _httpClient?.Dispose();
        }

        public async Task<TResponse?> InvokeAsync<TResponse>(
            object request,
            string? relativeUrl = null,
            TimeSpan? timeout = null,
            CancellationToken token = default)
            where TResponse : class
        {
            var httpRequestUrl = GetHttpRequestUrl(relativeUrl);
            var httpRequestBody = JsonSerializer.Serialize(request, _jsonSerializerOptions);
            // Without a timeout this source never fires by itself. With one, whichever of it or
            // the caller's token fires first cancels everything below, including retry delays and
            // the JWT refresh.
            using var httpRequestTimeoutCancellation = timeout.HasValue ? new CancellationTokenSource(timeout.Value) : new CancellationTokenSource();
            using var httpRequestCancellation = CancellationTokenSource.CreateLinkedTokenSource(token, httpRequestTimeoutCancellation.Token);

            var httpResponse = await InvokeInternalAsync(httpRequestUrl, httpRequestBody, httpRequestCancellation.Token).ConfigureAwait(false);
            try
            {
                httpResponse.EnsureSuccessStatusCode();
                var httpResponseBody = await httpResponse.Content!
                    .ReadAsStringAsync().ConfigureAwait(false);
                return JsonSerializer.Deserialize<TResponse>(httpResponseBody, _jsonSerializerOptions);
            }
            catch (HttpRequestException exception)
            {
                // 400, 403, 404 and 405 become ConfigurationException, and 401 becomes
                // InvalidJwtException. Any other failing status, such as a 503 left after retries
                // run out, rethrows the original HttpRequestException.
                if (httpResponse.StatusCode == HttpStatusCode.BadRequest)
                {
                    throw new ConfigurationException("Client misconfiguration detected. Validation rules are inconsistent.", exception);
                }
                if (httpResponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new InvalidJwtException("Given JWT is not authorized on the specified gateway.", exception);
                }
                if (httpResponse.StatusCode == HttpStatusCode.Forbidden)
                {
                    throw new ConfigurationException("Client misconfiguration detected. JWT is configured in such a way that it has no access to Pechkin API.", exception);
                }
                if (httpResponse.StatusCode == HttpStatusCode.NotFound)
                {
                    throw new ConfigurationException("Client misconfiguration detected. Required server endpoints are absent.", exception);
                }
                if (httpResponse.StatusCode == HttpStatusCode.MethodNotAllowed)
                {
                    throw new ConfigurationException("Client misconfiguration detected. Required server endpoints are absent.", exception);
                }
                throw;
            }
        }

        private async Task<HttpResponseMessage> InvokeInternalAsync(
            string httpRequestUrl,
            string httpRequestBody,
            CancellationToken token)
        {
            // Holds the latest response. Each pass disposes the previous one before sending again,
            // so only the returned response stays open for the caller.
            HttpResponseMessage? response = null;
            using var retrier = _retrierFactory.Create();
            do
            {
                // The JWT is read from the cache on every pass, so a refresh made on an earlier
                // pass is picked up.
                var oldJwt = await _jwtCache.FindJwtAsync(token).ConfigureAwait(false);
                response?.Dispose();
                response = await InvokeInternalAsync(httpRequestUrl, httpRequestBody, oldJwt, token).ConfigureAwait(false);

                // On 401 the cache is asked for a refreshed JWT, and the request is re-sent only
                // if the value differs. That second response, whatever its status, goes on to the
                // retry check without another refresh in this pass.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _logger.LogInformation("JWT has been rejected.");
                    try
                    {
                        _logger.LogInformation("JWT is being refreshed.");
                        var newJwt = await _jwtCache.TryRefreshJwtAsync(oldJwt, token).ConfigureAwait(false);
                        if (newJwt != oldJwt)
                        {
                            _logger.LogInformation("JWT has been refreshed.");
                            response.Dispose();
                            response = await InvokeInternalAsync(httpRequestUrl, httpRequestBody, newJwt, token).ConfigureAwait(false);
                        }
                        else
                        {
                            _logger.LogWarning("JWT has been refreshed, but has the same value as been rejected previously.");
                        }
                    }
                    catch (Exception)
                    {
                        // If the refresh throws, the 401 response is disposed before the exception
                        // propagates.
                        response.Dispose();
                        throw;
                    }
                }

                // Only non-success responses consult the retrier. When it returns false, the loop
                // breaks and the failing response is returned for InvokeAsync to map.
                if (!response.IsSuccessStatusCode)
                {
                    if (await retrier.NextAsync(response.StatusCode, token).ConfigureAwait(false))
                    {
                        continue;
                    }
                }

                break;
            }
            while (true);

            return response;
        }

        private async Task<HttpResponseMessage> InvokeInternalAsync(
            string httpRequestUrl,
            string httpRequestBody,
            string? jwt,
            CancellationToken token)
        {
            using var httpRequest = new HttpRequestMessage();
            httpRequest.Content = new StringContent(httpRequestBody, Encoding.UTF8, "application/json");
            httpRequest.RequestUri = new Uri(httpRequestUrl);
            httpRequest.Method = HttpMethod.Post;
            httpRequest.Headers!.Accept!.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrEmpty(_sdkName))
            {
                // User-Agent is added only when the SDK name is non-empty; a missing version
                // becomes an empty product version.
                httpRequest.Headers!.UserAgent.Add(new ProductInfoHeaderValue(_sdkName, _sdkVersion ?? string.Empty));
            }
            httpRequest.Headers!.SetJwt(jwt);

            return await _httpClient.SendAsync(httpRequest, token).ConfigureAwait(false);
        }

        private string GetHttpRequestUrl(string? relativeUrl)
        {
            var @string = _baseUrl.JoinAsString(relativeUrl);
            // For base "B" and "/poll", this gives "B/poll?sdk-company-id=C". If the joined URL
            // already holds a "?", the parameter is joined with "&" instead.
            return @string + (@string.Contains("?") ? "&" : "?") + $"sdk-company-id={_encodedCompanyId}";
        }

        /// <summary>
        /// Shared camel-case options for request serialization and response deserialization, so a
        /// property Foo maps to the JSON name foo.
        /// </summary>
        private static readonly JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };
    }
}
