/*
 * Hosts the SDK's public entry point. Client.Builder wires a JWT cache, an HTTP invoker factory,
 * an API client factory and a room consume enumerator factory into a Client. Client.ConsumeAsync
 * then drives an enumerator over one room, has it consume each step, and keeps the latest offset
 * it returns. Disposing the client cancels a shared token that every running ConsumeAsync links
 * to, then disposes the JWT cache through the callback Build supplies. ConsumeArgs, ConsumeResult
 * and Message are immutable records whose nested builders check required fields in Build, and
 * ClientException is the error type handed back inside ConsumeResult.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using briviNor.Pechkin.Sdk.Internal;
using briviNor.Pechkin.Sdk.Internal.Threading;
using briviNor.Pechkin.Sdk.Internal.Jwt;
using briviNor.Pechkin.Sdk.Internal.Jwt.Net;
using briviNor.Pechkin.Sdk.Internal.Api;
using briviNor.Pechkin.Sdk.Internal.Consuming;
using briviNor.Pechkin.Sdk.Internal.Extensions;

namespace briviNor.Pechkin.Sdk
{
    /// <summary>
    /// Runs room consumption loops and tears them down on disposal; the instance owns its
    /// cancellation source and, through the dispose callback, the JWT cache created in Build.
    /// </summary>
    public sealed class Client : IClient, IDisposable
    {
        private readonly ILogger<Client> _logger;
        private readonly IRoomConsumeEnumeratorFactory _roomConsumeEnumeratorFactory;
        /// <summary>
        /// Optional hook run once at the end of Dispose; Build passes one that disposes the JWT
        /// cache.
        /// </summary>
        private readonly Action _onDisposed;

        /// <summary>
        /// Guards Dispose so cancellation and the callback run only for the first caller, even when
        /// calls are concurrent.
        /// </summary>
        private readonly OneTimeSwitch _isDisposed = new OneTimeSwitch();
        /// <summary>
        /// Cancelled on Dispose; each ConsumeAsync call links its token to this one, so disposal
        /// stops loops that are in flight.
        /// </summary>
        private readonly CancellationTokenSource _disposedCancellation = new CancellationTokenSource();

        /// <summary>
        /// Internal so that instances come from Builder; onDisposed may be null, but logger and
        /// factory may not.
        /// </summary>
        internal Client(ILogger<Client> logger, IRoomConsumeEnumeratorFactory roomConsumeEnumeratorFactory, Action onDisposed = null)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _roomConsumeEnumeratorFactory = roomConsumeEnumeratorFactory ?? throw new ArgumentNullException(nameof(roomConsumeEnumeratorFactory));
            _onDisposed = onDisposed;
        }

        public bool IsDisposed => _isDisposed.IsSet();

        /// <summary>
        /// Idempotent: a second or concurrent call returns at once. Cancel comes before disposing
        /// the source so that linked tokens in running ConsumeAsync calls observe the cancellation
        /// first.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed.TrySet() == false)
            {
                return;
            }

            _logger.LogDebug("Disposing...");

            _disposedCancellation?.Cancel();
            _disposedCancellation?.Dispose();

            // Runs after cancellation, so resources such as the JWT cache are released only after
            // loops have been signalled to stop.
            _onDisposed?.Invoke();
            
            _logger.LogDebug("Disposed.");
        }

        /// <summary>
        /// A disposed client or null args throw; once the loop starts, errors are returned in the
        /// result instead of thrown. Cancellation through stoppingToken counts as a normal stop,
        /// with no exception in the result.
        /// </summary>
        public async Task<ConsumeResult> ConsumeAsync(ConsumeArgs args, CancellationToken stoppingToken)
        {
            ThrowIfDisposed();

            if (args == null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // The linked source fires on either client disposal or the caller's token and is
            // disposed when the call ends; the log scope tags every entry with the room id.
            using (var cancellation = CancellationTokenSource.CreateLinkedTokenSource(_disposedCancellation.Token, stoppingToken))
            using (_logger.BeginScope(new { args.RoomId }))
            {
                var token = cancellation.Token;

                _logger.LogInformation("Consumption has been started.");

                // Args are set up front because ConsumeResult.Builder.Build requires them; the
                // offset stays null if no step completes.
                var resultBuilder = new ConsumeResult.Builder().WithArgs(args);

                try
                {
                    using (var enumerator = _roomConsumeEnumeratorFactory.Create(args))
                    {
                        // Each iteration asks the enumerator for the next step, then has it
                        // consume and report the offset; the loop ends when MoveNextAsync returns
                        // false or something throws.
                        while (await enumerator.MoveNextAsync(token).ConfigureAwait(false))
                        {
                            ulong offset = await enumerator.ConsumeAsync(token).ConfigureAwait(false);

                            // Overwrites rather than accumulates, so after offsets 10, 11 and 12
                            // the result carries 12; on a later failure it keeps the last
                            // successful one.
                            resultBuilder.WithLatestConsumedOffset(offset);
                        }
                    }
                }
                catch (OperationCanceledException ex) when (stoppingToken.IsCancellationRequested)
                {
                    // Reached only when the caller's stoppingToken was cancelled; a cancellation
                    // caused by Dispose alone fails the filter, falls to the general handler below
                    // and ends up as a ClientException in the result.
                    _logger.LogDebug(ex, "There was an exception during consumption termination.");
                }
                catch (Exception ex)
                {
                    // Keeps a ClientException as it is and wraps anything else, preserving the
                    // message and the original as the inner exception.
                    var clientException = ex as ClientException ?? new ClientException(ex.Message, ex);

                    _logger.LogError(clientException, "There was an exception during consumption execution.");

                    resultBuilder.WithException(clientException);
                }

                _logger.LogInformation("Consumption has been stopped.");

                // Build cannot fail here, since args were checked for null before the try.
                return resultBuilder.Build();
            }
        }

        /// <summary>
        /// Checked on entry only; disposal during a call is handled through the linked cancellation
        /// token instead.
        /// </summary>
        private void ThrowIfDisposed()
        {
            if (_isDisposed.IsSet())
            {
                throw new ObjectDisposedException(nameof(Client));
            }
        }

    /// <summary>
    /// Fluent builder for Client: the company id must be present, the URL is validated in Build
    /// through JwtHttpBaseUrl.TryCreate, and the logger factory, JWT provider and host app details
    /// are optional.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class Builder
    {
        private Uri _url;
        private ILoggerFactory _loggerFactory;
        private IJwtProvider _jwtProvider;
        private string _hostAppName;
        private string _hostAppVserion;
        private string _companyId;

        public Builder WithUrl(Uri url)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            _url = url;

            return this;
        }

        /// <summary>
        /// Parses with the Uri constructor, so a malformed string throws UriFormatException here
        /// rather than in Build.
        /// </summary>
        public Builder WithUrl(string url)
        {
            if (url == null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            return WithUrl(new Uri(url));
        }

        /// <summary>
        /// Passing null clears the provider, and Build then falls back to NullJwtProvider.
        /// </summary>
        public Builder WithJwtProvider(IJwtProvider jwtProvider)
        {
            _jwtProvider = jwtProvider;

            return this;
        }

        /// <summary>
        /// Adapter for providers that ignore the context: the wrapper drops the known-JWT
        /// information and forwards only the token. Null is passed through, so it clears the
        /// provider.
        /// </summary>
        public Builder WithJwtProvider(Func<CancellationToken, Task<string>> jwtProviderFunc)
        {
            return WithJwtProvider(jwtProviderFunc == null ?
                null :
                new Func<IJwtProviderContext, CancellationToken, Task<string>>(async (ctx, ct) => await jwtProviderFunc(ct).ConfigureAwait(false))
            );
        }

        public Builder WithJwtProvider(Func<IJwtProviderContext, CancellationToken, Task<string>> jwtProviderFunc)
        {
            // Wraps the delegate in FuncJwtProvider, which rejects a delegate that returns a null
            // task.
            return WithJwtProvider(jwtProviderFunc == null ? null : new FuncJwtProvider(jwtProviderFunc));
        }

        public Builder WithCompanyId(string companyId)
        {
            _companyId = companyId;

            return this;
        }

        public Builder WithLoggerFactory(ILoggerFactory loggerFactory)
        {
            _loggerFactory = loggerFactory;

            return this;
        }

        /// <summary>
        /// Both values are optional; Meta accepts null but throws when Build runs if either is over
        /// 1000 characters.
        /// </summary>
        public Builder WithHostApp(string name, string version)
        {
            _hostAppName = name;
            _hostAppVserion = version;

            return this;
        }

        /// <summary>
        /// Validates the configuration, then builds the dependency chain from the bottom up:
        /// provider into cache, cache into the HTTP invoker factory, that into the API client
        /// factory, and that into the room consume enumerator factory handed to Client.
        /// </summary>
        public Client Build()
        {
            if (_companyId == null)
            {
                throw new InvalidOperationException("Company id is required.");
            }

            // Failure is signalled by a non-null error message, not by the return value.
            var jwtHttpBaseUrl = JwtHttpBaseUrl.TryCreate(_url, out string error);
            if (error != null)
            {
                throw new InvalidOperationException(error);
            }

            var loggerFactory = _loggerFactory ?? NullLoggerFactory.Instance;
            // The SDK version is the executing assembly's version; Meta throws ArgumentException
            // if the host app name or version exceed its limits.
            var meta = new Meta("briviNor.Pechkin.Sdk-dotnet", Assembly.GetExecutingAssembly().GetName().Version.ToString(), _hostAppName, _hostAppVserion);

            // Without a provider, the cache fetches a null JWT once and keeps returning it.
            var jwtProvider = _jwtProvider ?? NullJwtProvider.Instance;
            var jwtCache = new JwtCache(jwtProvider);
            var jwtHttpActionInvokerFactory = new JwtHttpActionInvokerFactory(loggerFactory, jwtCache, meta, jwtHttpBaseUrl, _companyId);

            var apiClientFactory = new ApiClientFactory(loggerFactory, jwtHttpActionInvokerFactory, meta);
            var eventContextFactory = new ConsumeContextFactory();
            var roomConsumeEnumeratorFactory = new RoomConsumeEnumeratorFactory(loggerFactory, apiClientFactory, eventContextFactory);

            var logger = loggerFactory.CreateLogger<Client>();

            // Captures the cache so that disposing the client releases its lock; each client gets
            // its own cache.
            void OnDisposed()
            {
                jwtCache.Dispose();
            }

            var client = new Client(logger, roomConsumeEnumeratorFactory, OnDisposed);

            // Logs the resolved settings once; useJwtProvider is false exactly when the null
            // provider fallback was used.
            logger.With(("url", jwtHttpBaseUrl.Value), ("companyId", _companyId), ("useJwtProvider", jwtProvider is NullJwtProvider ? false : true), ("sdkName", meta.SdkName), ("sdkVersion", meta.SdkVersion), ("hostAppName", meta.HostAppName), ("hostAppVersion", meta.HostAppVersion)).LogDebug("Client instance initialized.");

            return client;
        }
    }
    }

    /// <summary>
    /// The exception type surfaced to SDK callers; ConsumeAsync wraps any other exception in it and
    /// returns it in ConsumeResult rather than throwing.
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ClientException : Exception
    {
        public ClientException(string message)
            : base(message)
        {
        }

        public ClientException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization constructor that follows the pattern of the Serializable base Exception.
        /// </summary>
        protected ClientException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Immutable inputs for one ConsumeAsync call, created only through Builder, which requires
    /// RoomId and Consume.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class ConsumeArgs
    {
        private ConsumeArgs()
        {
        }

        public RoomId RoomId { get; private set; }
        public Func<IConsumeContext, CancellationToken, Task> Consume { get; private set; }
        public ulong? LatestKnownOffset { get; private set; }
        public Func<CancellationToken, Task> HeartBeat { get; private set; }

        public sealed class Builder
        {
            private RoomId _roomId;
            private Func<IConsumeContext, CancellationToken, Task> _consume;
            private Func<CancellationToken, Task> _heartBeat;
            private ulong? _latestKnownOffset;

            /// <summary>
            /// Copy constructor for deriving modified args from existing ones; a null argument
            /// yields an empty builder.
            /// </summary>
            public Builder(ConsumeArgs args)
            {
                _roomId = args?.RoomId;
                _consume = args?.Consume;
                _heartBeat = args?.HeartBeat;
                _latestKnownOffset = args?.LatestKnownOffset;
            }

            public Builder()
            {
            }

            public Builder WithRoomId(RoomId roomId)
            {
                _roomId = roomId;
                return this;
            }

            public Builder WithConsume(Func<IConsumeContext, CancellationToken, Task> consume)
            {
                _consume = consume;
                return this;
            }

            public Builder WithHeartBeat(Func<CancellationToken, Task> heartBeat)
            {
                _heartBeat = heartBeat;
                return this;
            }

            public Builder WithLatestKnownOffset(ulong? latestKnownOffset)
            {
                _latestKnownOffset = latestKnownOffset;
                return this;
            }

            /// <summary>
            /// HeartBeat and LatestKnownOffset may stay null; a missing room id or consume callback
            /// throws InvalidOperationException.
            /// </summary>
            public ConsumeArgs Build()
            {
                if (_roomId == null)
                {
                    throw new InvalidOperationException("Room id is required.");
                }

                if (_consume == null)
                {
                    throw new InvalidOperationException("Consume is required.");
                }

                return new ConsumeArgs
                {
                    RoomId = _roomId,
                    Consume = _consume,
                    HeartBeat = _heartBeat,
                    LatestKnownOffset = _latestKnownOffset
                };
            }
        }
    }

    /// <summary>
    /// Outcome of one ConsumeAsync call: Exception is null when consumption ended normally or
    /// through the caller's token, and LatestConsumedOffset is null when no step completed.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class ConsumeResult
    {
        private ConsumeResult()
        {
        }

        public ConsumeArgs Args { get; private set; }
        public ClientException Exception { get; private set; }
        public ulong? LatestConsumedOffset { get; private set; }

        [ExcludeFromCodeCoverage]
        public sealed class Builder
        {
            private ConsumeArgs _args;
            private ClientException _exception;
            private ulong? _latestConsumedOffset;

            public Builder WithArgs(ConsumeArgs args)
            {
                _args = args;
                return this;
            }

            public Builder WithException(ClientException exception)
            {
                _exception = exception;
                return this;
            }

            public Builder WithLatestConsumedOffset(ulong offset)
            {
                _latestConsumedOffset = offset;
                return this;
            }

            public ConsumeResult Build()
            {
                if (_args == null)
                {
                    throw new InvalidOperationException("Args is required.");
                }

                return new ConsumeResult
                {
                    Args = _args,
                    Exception = _exception,
                    LatestConsumedOffset = _latestConsumedOffset
                };
            }
        }
    }

    /// <summary>
    /// Immutable room message; Builder requires both room id and value, though an empty string
    /// value is accepted.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class Message
    {
        private Message()
        {
        }

        public RoomId RoomId { get; private set; }
        public string Value { get; private set; }

        public sealed class Builder
        {
            private RoomId _roomId;
            private string _value;

            public Builder WithRoomId(RoomId roomId)
            {
                _roomId = roomId;
                return this;
            }

            public Builder WithValue(string value)
            {
                _value = value;
                return this;
            }

            public Message Build()
            {
                if (_roomId == null)
                {
                    throw new InvalidOperationException("Room id is required.");
                }

                if (_value == null)
                {
                    throw new InvalidOperationException("Value is required.");
                }

                return new Message
                {
                    RoomId = _roomId,
                    Value = _value
                };
            }
        }
    }
}
