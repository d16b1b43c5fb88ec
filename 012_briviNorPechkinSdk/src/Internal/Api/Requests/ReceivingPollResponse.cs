/*
 * Poll response holding a list of per-room results. A null list throws ArgumentException.
 * ApiClientRoomPoller calls Single on this list, so it fails unless the list has exactly one
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class ReceivingPollResponse
    {
        #region Properties

        public List<ReceivingPollResponseRoom> Rooms { get; }

        #endregion

        #region Constructors

        public ReceivingPollResponse(List<ReceivingPollResponseRoom> rooms)
        {
            Rooms = rooms ?? throw new ArgumentException("Rooms is required.", nameof(rooms));
        }

        #endregion
    }
}
