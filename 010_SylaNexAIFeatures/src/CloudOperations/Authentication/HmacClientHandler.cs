/*
 * Signs each request with HMAC-SHA256 over the app id, method, encoded URI, timestamp and a fresh
 * nonce, then passes it on to the network-failure handling.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace SylaNex.AIFeatures.CloudOperations.Authentication;

/// <summary>
/// Implements authorization using the preshared hash-based message authentication
/// </summary>
internal class HmacClientHandler:NetworkFailureTranslatingHandler
{
   private readonly string _appId;
   private readonly string _apiKey;

   public HmacClientHandler(string appId, string apiKey)
   {
      _appId = appId;
      _apiKey = apiKey;
   }

   protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
   {
      var method = request.Method.Method;
      var uri = Uri.EscapeDataString(request.RequestUri.AbsoluteUri).ToLower();
      var datetimeOffset = DateTimeOffset.Now;
      var unixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
      var timeSpan = datetimeOffset - unixEpoch;
      // Whole seconds since the Unix epoch, rounded. The subtraction compares UTC instants, so the
      // local offset does not change the value.
      var ts = Convert.ToUInt64(timeSpan.TotalSeconds).ToString();
      var nonce = Guid.NewGuid().ToString("N");
      var signatureRawData = String.Format("{0}{1}{2}{3}{4}", _appId, method, uri, ts, nonce);
      // The API key must be Base64 or this throws FormatException; its decoded bytes are the HMAC
      // key.
      var signature = Convert.FromBase64String(_apiKey);
      var bytes = Encoding.UTF8.GetBytes(signatureRawData);
      using var hmac = new HMACSHA256(signature);
      var hash = hmac.ComputeHash(bytes);
      var requestSignatureBase64String = Convert.ToBase64String(hash);
      // The header value reads "Hmac appId:signature:nonce:ts", so the server can rebuild the
      // signed string.
      request.Headers.Authorization = new AuthenticationHeaderValue("Hmac", $"{_appId}:{requestSignatureBase64String}:{nonce}:{ts}");

      return base.SendAsync(request, cancellationToken);
   }
}
