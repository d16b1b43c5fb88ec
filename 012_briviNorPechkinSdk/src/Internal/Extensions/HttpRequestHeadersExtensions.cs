/*
 * Sets or clears the Authorization header: a non-null JWT becomes a Bearer credential, and null
 * removes any existing one.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;

namespace briviNor.Pechkin.Sdk.Internal.Extensions
{
    [ExcludeFromCodeCoverage]
    internal static class HttpRequestHeadersExtensions
    {
        public static void SetJwt(this HttpRequestHeaders self, string? jwt)
        {
            self.Authorization = jwt == null ? null : new AuthenticationHeaderValue("Bearer", jwt);
        }
    }
}
