/*
 * Response holding a list of poll entries. A null list throws ArgumentException, while an empty
 * list is accepted, so callers may receive no polls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class ReceivingInitResponse
    {
        #region Props

        public List<ReceivingInitResponsePoll> Polls { get; }

        #endregion

        #region Constructors

        public ReceivingInitResponse(List<ReceivingInitResponsePoll> polls)
        {
            Polls = polls ?? throw new ArgumentException("Polls is required.", nameof(polls));
        }

        #endregion
    }
}
