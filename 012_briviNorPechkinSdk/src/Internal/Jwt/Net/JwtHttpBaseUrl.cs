/*
 * Holds an absolute base URL. TryCreate returns null with an error message for a null or relative
 * URL instead of throwing.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Jwt.Net
{
    [ExcludeFromCodeCoverage]
    internal sealed class JwtHttpBaseUrl
    {
        private JwtHttpBaseUrl()
        {
        }

        public string? Value { get; private set; }

        public string JoinAsString(string? relativeUrl)
        {
            // A null or empty relative URL returns the base alone. Otherwise it must start with
            // "/" and is appended directly: base "B" and "/receiving" give "B/receiving".
            if (string.IsNullOrEmpty(relativeUrl))
            {
                return Value!;
            }
            else if (!relativeUrl!.StartsWith("/"))
            {
                throw new ArgumentException("Relative url must start with /.", nameof(relativeUrl));
            }
            return Value + relativeUrl;
        }

        public static JwtHttpBaseUrl? TryCreate(Uri? baseUrl, out string? error)
        {
            error = null;

            if (baseUrl == null)
            {
                error = "Url is required.";
            }
            else if (!baseUrl.IsAbsoluteUri)
            {
                error = "Url must be absolute url.";
            }

            if (error != null)
            {
                return null;
            }

            // Trailing slashes are trimmed so that joining a path with a leading slash yields no
            // double slash.
            return new JwtHttpBaseUrl { Value = baseUrl!.ToString().TrimEnd('/') };
        }
    }
}
