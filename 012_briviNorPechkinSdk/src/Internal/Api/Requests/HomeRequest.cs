/*
 * Request body carrying the SDK name and version, both required, plus host application name and
 * version that may be set afterwards.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class HomeRequest
    {
        #region Properties

        public string SdkName { get; }
        public string SdkVersion { get; }
        public string HostAppName { get; set; }
        public string HostAppVersion { get; set; }

        #endregion

        #region Constructors

        public HomeRequest(string sdkName, string sdkVersion)
        {
            // A null, empty or whitespace-only value throws ArgumentException at construction, so
            // a HomeRequest never holds a blank SDK name or version.
            SdkName = !string.IsNullOrWhiteSpace(sdkName) ? sdkName : throw new ArgumentException("SDK name is required.", nameof(sdkName));
            SdkVersion = !string.IsNullOrWhiteSpace(sdkVersion) ? sdkVersion : throw new ArgumentException("SDK version is required.", nameof(sdkVersion));
        }

        #endregion
    }
}
