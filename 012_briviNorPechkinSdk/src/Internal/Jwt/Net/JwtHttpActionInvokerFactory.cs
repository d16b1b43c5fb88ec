/*
 * Creates JwtHttpActionInvoker instances, each with its own HttpClient. They share the JWT cache,
 * base URL, SDK metadata, company id and the singleton retrier factory. With cookies on, the
 * client keeps a cookie container, so cookies set by one response go out on later requests of the
 * same invoker.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;

namespace briviNor.Pechkin.Sdk.Internal.Jwt.Net
{
    [ExcludeFromCodeCoverage]
    internal sealed class JwtHttpActionInvokerFactory
        : IJwtHttpActionInvokerFactory
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly IJwtCache _jwtCache;
        private readonly Meta _meta;
        private readonly JwtHttpBaseUrl _baseUrl;
        private readonly string _companyId;

        public JwtHttpActionInvokerFactory(
            ILoggerFactory loggerFactory,
            IJwtCache jwtCache,
            Meta meta,
            JwtHttpBaseUrl baseUrl,
            string companyId)
        {
            _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
            _jwtCache = jwtCache ?? throw new ArgumentNullException(nameof(jwtCache));
            _meta = meta ?? throw new ArgumentNullException(nameof(meta));
            _baseUrl = baseUrl ?? throw new ArgumentNullException(nameof(baseUrl));
            _companyId = companyId ?? throw new ArgumentNullException(nameof(companyId));
        }

        public IJwtHttpActionInvoker Create(bool cookies = false)
        {
            // The client is built before the invoker; if the invoker constructor throws, the catch
            // disposes the client so it is not left open.
            var httpClient = CreateClient(cookies);

            try
            {
                return new JwtHttpActionInvoker(
                    _loggerFactory.CreateLogger<JwtHttpActionInvoker>(),
                    httpClient,
                    _jwtCache,
                    JwtHttpActionInvokerRetrierFactory.Instance,
                    _baseUrl,
                    _meta.SdkName,
                    _meta.SdkVersion,
                    _companyId);
            }
            catch (Exception)
            {
                httpClient.Dispose();
                throw;
            }
        }

        private HttpClient CreateClient(bool cookies)
        {
            if (!cookies)
            {
                // The cookieless client uses the default handler.
                return new HttpClient();
            }

            // Passing true makes the client dispose this handler with itself, so disposing the
            // invoker also releases the handler and its cookie container.
            return new HttpClient(new HttpClientHandler
            {
                UseCookies = true,
                CookieContainer = new CookieContainer()
            }, true);
        }
    }
}
