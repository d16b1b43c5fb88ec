/*
 * Validated descriptor of the SDK and the host application, built once in Client.Builder.Build and
 * handed to the HTTP invoker and API client factories. Invalid input throws ArgumentException from
 * the constructor, so a built Meta always satisfies the limits below.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal
{
    [ExcludeFromCodeCoverage]
    internal sealed class Meta
    {
        /// <summary>
        /// The SDK name and version must be non-blank and at most 500 characters long.
        /// </summary>
        private const int SDK_NAME_MAX_LENGTH = 500;
        private const int SDK_VERSION_MAX_LENGTH = 500;
        /// <summary>
        /// The host app name and version are optional: null passes, and since only length is
        /// checked, empty or blank strings pass too; anything over 1000 characters throws.
        /// </summary>
        private const int HOST_APP_NAME_MAX_LENGTH = 1000;
        private const int HOST_APP_VERSION_MAX_LENGTH = 1000;

        public Meta(string sdkName, string sdkVersion, string hostAppName, string hostAppVersion)
        {
            // Example: a 501-character name fails the length check and throws, while a
            // 500-character one is stored.
            if (string.IsNullOrWhiteSpace(sdkName) == false)
            {
                if (sdkName.Length <= SDK_NAME_MAX_LENGTH)
                {
                    SdkName = sdkName;
                }
                else
                {
                    throw new ArgumentException($"Sdk name is too long. Limit is {SDK_NAME_MAX_LENGTH} characters.");
                }
            }
            else
            {
                throw new ArgumentException("Sdk name is required.", nameof(sdkName));
            }

            if (string.IsNullOrWhiteSpace(sdkVersion) == false)
            {
                if (sdkVersion.Length <= SDK_VERSION_MAX_LENGTH)
                {
                    SdkVersion = sdkVersion;
                }
                else
                {
                    throw new ArgumentException($"Sdk version is too long. Limit is {SDK_VERSION_MAX_LENGTH} characters.");
                }
            }
            else
            {
                throw new ArgumentException("Sdk version is required.", nameof(sdkVersion));
            }

            if (hostAppName == null || hostAppName.Length <= HOST_APP_NAME_MAX_LENGTH)
            {
                HostAppName = hostAppName;
            }
            else
            {
                throw new ArgumentException($"Host app name is too long. Limit is {HOST_APP_NAME_MAX_LENGTH} characters.");
            }

            if (hostAppVersion == null || hostAppVersion.Length <= HOST_APP_VERSION_MAX_LENGTH)
            {
                HostAppVersion = hostAppVersion;
            }
            else
            {
                throw new ArgumentException($"Host app version is too long. Limit is {HOST_APP_VERSION_MAX_LENGTH} characters.");
            }
        }

        public string SdkName {get;}
        public string SdkVersion {get;}

        public string HostAppName {get;}
        public string HostAppVersion {get;}
    }
}
