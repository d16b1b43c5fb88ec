/*
 * Adds a token and identity headers taken from a provider on every send, and turns 401 and 403
 * replies into AuthenticationException with a fault code.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace SylaNex.AIFeatures.CloudOperations.Authentication;

/// <summary>
/// Authorization handler that obtains JWT token from the authentication provider and assigns it to Authorization header
/// </summary>
internal class JwtRelayClientHandler : NetworkFailureTranslatingHandler
{
   private readonly Func<CancellationToken, Task<AuthenticationInfo?>> _authenticationProvider;
   private readonly string _authenticationScheme;

   public JwtRelayClientHandler(Func<CancellationToken, Task<AuthenticationInfo?>> authenticationProvider, string authenticationScheme)
   {
      _authenticationProvider = authenticationProvider;
      _authenticationScheme = authenticationScheme;
   }

   protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
   {
      // The provider runs on every request, so a caching provider decides whether the token is
      // reused.
      var authenticationInfo = await _authenticationProvider(cancellationToken);
      // With null or empty info the request is sent without any auth headers.
      if (authenticationInfo is not null && authenticationInfo != AuthenticationInfo.Empty)
      {
         request.Headers.Authorization = new AuthenticationHeaderValue(_authenticationScheme, authenticationInfo.Jwt);
         request.Headers.Add("Username", authenticationInfo.Username);
         request.Headers.Add("Device-Id", authenticationInfo.DeviceId);
         request.Headers.Add("Solveren-Authority", authenticationInfo.Authority);
      }

      var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
      switch (response.StatusCode)
      {
         case HttpStatusCode.Unauthorized:
         case HttpStatusCode.Forbidden:
            // A 401 maps to InvalidAuthentication and a 403 to InvalidAuthorization. The response
            // is not returned to the caller, and the operation id is empty.
            throw new AuthenticationException("", $"{(int)response.StatusCode} ({response.StatusCode})", null) { FaultCode = response.StatusCode==HttpStatusCode.Unauthorized ? CloudOperationFaultCode.InvalidAuthentication : CloudOperationFaultCode.InvalidAuthorization};
      }
      return response;
   }
}
