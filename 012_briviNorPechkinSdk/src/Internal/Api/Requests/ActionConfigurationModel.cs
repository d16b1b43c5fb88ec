/*
 * Describes a server action: a required name, a relative URL that must start with a slash, and an
 * optional timeout in seconds.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class ActionConfigurationModel
    {
        #region Properties

        public string Name { get; }
        public string RelativeUrl { get; }
        public uint? Timeout { get; set; }

        #endregion

        #region Constructors

        public ActionConfigurationModel(string name, string relativeUrl)
        {
            Name = !string.IsNullOrWhiteSpace(name) ? name : throw new ArgumentException("Name is required.", nameof(name));
            // A null or whitespace URL fails as required; a non-blank URL such as "poll" with no
            // leading slash fails the slash check.
            RelativeUrl = !string.IsNullOrWhiteSpace(relativeUrl)
                ? relativeUrl.StartsWith("/")
                    ? relativeUrl
                    : throw new ArgumentException("Relative url must start with /", nameof(relativeUrl))
                : throw new ArgumentException("Relative url is required.", nameof(relativeUrl));
        }

        #endregion

        public TimeSpan? GetTimeoutAsTimeSpan()
        {
            // A Timeout of 30 gives a 30-second TimeSpan; null gives null.
            return Timeout.HasValue ? TimeSpan.FromSeconds(Timeout.Value) : null;
        }
    }
}
