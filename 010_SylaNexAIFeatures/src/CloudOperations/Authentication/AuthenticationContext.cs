/*
 * Builds contexts that pair a service base address with an HTTP handler that authenticates each
 * outgoing request, through three factories: relaying the current portal token, getting a token
 * tied to a started operation, or signing with a preshared key. The client-creation members, such
 * as CreateRestClient, use the base address, the handler and RequestMetadata held here.
 * WebPortalJwt chains calls: it creates an operation on the portal, then uses a second,
 * relay-authenticated context to start that operation with the availability service. The token
 * that call returns then authenticates every later request.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using SylaNex.AIFeatures.CloudOperations.Availability;
using SylaNex.AIFeatures.Utilities;
using Welnodor.WebPortalClient;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;

namespace SylaNex.AIFeatures.CloudOperations.Authentication;

internal partial class AuthenticationContext
{
   private readonly        Uri                 _baseAddress;
   private readonly        HttpClientHandler?  _clientHandler;
   /// <summary>
   /// Every context asks for HTTP/2.
   /// </summary>
   private static readonly Version             _httpVersion = HttpVersion.Version20;
   /// <summary>
   /// Web defaults mean camelCase names and case-insensitive matching, and NaN or Infinity may
   /// arrive as named literals in number fields.
   /// </summary>
   private static readonly JsonSerializerOptions _jsonOptions = new(JsonSerializerDefaults.Web) { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
   private                 RequestMetadata     RequestMetadata { get; init; } = RequestMetadata.Default;

   public static AuthenticationContext WebPortalJwtRelay(Uri baseAddress, RequestMetadata requestMetadata, Func<CancellationToken, Task<AuthenticationInfo>>? authenticationProvider = null)
   {
      var webPortalAccessor = WebPortalAccessor.Instance;
      // When no provider is given, each request reads the portal's current authentication info at
      // send time.
      var clientHandler = new JwtRelayClientHandler(authenticationProvider ?? webPortalAccessor.GetCurrentAuthenticationInfo, "Bearer");
      return new AuthenticationContext(baseAddress, clientHandler)
      {
         RequestMetadata = requestMetadata,
      };
   }

   /// <param name="baseAddress">Service URL</param>
   /// <param name="operationId">Operation identifier</param>
   /// <param name="unitCount">Requested capacity (number of treatments)</param>
   /// <param name="logger">Logger instance</param>
   /// <param name="requestMetadata"><see cref="RequestMetadata"/> containing UseCaseId</param>
   /// <returns>Handler that wraps JWT token acquired from WebPortal with capacity allocation data</returns>
   public static AuthenticationContext WebPortalJwt(Uri baseAddress, string operationId, int unitCount, ILogger logger, RequestMetadata requestMetadata)
   {
      // The lock and the cached task are captured by the handler below, so every request sent
      // through this context shares one operation start.
      var authLock = new object();
      Task<AuthenticationInfo>? authTask = null;

      Task<AuthenticationInfo> GetCurrentAuthenticationInfo(CancellationToken cancellationToken)
      {
         lock (authLock)
         {
            // A running or completed task is reused, so the operation is created once. Only a
            // faulted or canceled task is replaced, which means a failure is retried on the next
            // request. The cached task runs with the token of the caller that started it.
            if (authTask is null || authTask.IsFaulted || authTask.IsCanceled)
            {
               authTask = StartOperation(cancellationToken);
            }
            return authTask;
         }
      }

      async Task<AuthenticationInfo> StartOperation(CancellationToken cancellationToken)
      {
         var webPortal = WebPortalAccessor.Instance;
         // A missing UseCaseId throws inside this async method, so callers see a faulted task, and
         // the next request tries again.
         var uuid = await webPortal.CreateOperation(operationId,
                                                    unitCount,
                                                    requestMetadata.UseCaseId ?? throw new ArgumentException("request metadata should have UseCaseId assigned", nameof(requestMetadata)),
                                                    cancellationToken).ConfigureAwait(false);
         var authInfo = await webPortal.GetCurrentAuthenticationInfo(cancellationToken).ConfigureAwait(false);
         // This temporary context sends the portal token under the Bearer scheme and is disposed
         // once StartOperation returns.
         using var availabilityClient = new AuthenticationContext(baseAddress, new JwtRelayClientHandler(_ => Task.FromResult<AuthenticationInfo?>(authInfo), "Bearer"))
                                        {
                                           RequestMetadata = requestMetadata
                                        }
                                       .CreateRestClient<OperationsAvailabilityClient>();
         var jwt = await availabilityClient.StartOperation(uuid, unitCount, GetClientVersion(), cancellationToken).ConfigureAwait(false);
         // Username, device and authority stay from the portal info; only the token is replaced by
         // the one the service returned.
         return authInfo with { Jwt = jwt };
      }

      var handler = new JwtRelayClientHandler(GetCurrentAuthenticationInfo, "WebPortalJwt");
      return new AuthenticationContext(baseAddress, handler) { RequestMetadata = requestMetadata };
   }

   /// <summary>
   /// Gets Hmac Authentication Context that authenticates with the preshared AppId/ApiKey
   /// </summary>
   /// <param name="baseAddress">Service URL</param>
   /// <param name="appId">Application identifier</param>
   /// <param name="apiKey">Preshared application authentication key</param>
   /// <param name="requestMetadata"><see cref="RequestMetadata"/> containing UseCaseId</param>
   public static AuthenticationContext Hmac(Uri baseAddress, string appId, string apiKey, RequestMetadata requestMetadata)
   {
      var clientHandler = new HmacClientHandler(appId, apiKey);
      return new AuthenticationContext(baseAddress, clientHandler) { RequestMetadata = requestMetadata };
   }

   private static string GetClientVersion()
   {
      var assemblyName = Assembly.GetExecutingAssembly().GetName();
      return $"{assemblyName.Name}-v{assemblyName?.Version?.Major}.{assemblyName?.Version?.Minor}";
   }

   private AuthenticationContext(Uri baseAddress, HttpClientHandler clientHandler)
   {
      _baseAddress = baseAddress;
      _clientHandler = clientHandler;
   }

   /// <summary>
   /// Copies every key/value pair of RequestMetadata onto the given gRPC metadata and returns that
   /// same instance.
   /// </summary>
   private Metadata AddRequestMetadataOperationUserId<T>(Metadata metadata) where T:IGrpcClient<T>, IDisposable
   {
      foreach (var (key, value) in RequestMetadata)
      {
         metadata.Add(key, value);
      }
      return metadata;
   }


}
