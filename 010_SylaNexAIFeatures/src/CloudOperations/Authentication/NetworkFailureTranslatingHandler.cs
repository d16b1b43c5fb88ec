/*
 * Base handler that turns connection-level failures and timeouts into AuthenticationException with
 * ServiceUnavailable, while cancellation by the caller still propagates unchanged.
 */
using System;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace SylaNex.AIFeatures.CloudOperations.Authentication;

internal abstract class NetworkFailureTranslatingHandler : HttpClientHandler
{
   protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
   {
      try
      {
         return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
      }
      catch (HttpRequestException e) when (IsNetworkUnreachable(e))
      {
         throw new AuthenticationException("", e.Message, e) { FaultCode = CloudOperationFaultCode.ServiceUnavailable };
      }
      catch (TaskCanceledException e) when (!cancellationToken.IsCancellationRequested)
      {
         throw new AuthenticationException("", e.Message, e) { FaultCode = CloudOperationFaultCode.ServiceUnavailable };
      }
   }

   private static bool IsNetworkUnreachable(HttpRequestException exception)
   {
      var httpRequestError = exception.HttpRequestError;
      // Connection, DNS, TLS and proxy-tunnel errors count as unreachable, and so does any
      // SocketException found among the inner exceptions.
      return httpRequestError is HttpRequestError.ConnectionError or HttpRequestError.NameResolutionError or HttpRequestError.SecureConnectionError
                               or HttpRequestError.ProxyTunnelError
             || DentalConfig.Utils.ExceptionHelper.FindInnerExceptionOfType<SocketException>(exception) is not null;
   }
}
