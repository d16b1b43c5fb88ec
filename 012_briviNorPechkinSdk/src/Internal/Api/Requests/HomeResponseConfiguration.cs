/*
 * Holds the list of action configurations. A null list throws ArgumentException rather than
 * ArgumentNullException, while an empty list is accepted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class HomeResponseConfiguration
    {
        #region Properties

        public List<ActionConfigurationModel> Actions { get; }

        #endregion

        #region Constructors

        public HomeResponseConfiguration(List<ActionConfigurationModel> actions)
        {
            Actions = actions ?? throw new ArgumentException("Actions is required.", nameof(actions));
        }

        #endregion
    }
}
