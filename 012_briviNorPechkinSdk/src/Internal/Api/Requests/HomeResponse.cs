/*
 * Response wrapper holding the server configuration. A null configuration throws
 * ArgumentNullException, so Configuration is never null after construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class HomeResponse
    {
        #region Properties

        public HomeResponseConfiguration Configuration { get; }

        #endregion

        #region Constructors

        public HomeResponse(HomeResponseConfiguration configuration)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration), "Configuration is required.");
        }

        #endregion
    }
}
