/*
 * Poll request body; ApiClientRoomPoller adds exactly one room to Rooms. The list starts empty and
 * the setter rejects null with ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class ReceivingPollRequest
    {
        #region Fields

        private List<ReceivingPollRequestRoom> _rooms = new List<ReceivingPollRequestRoom>();

        #endregion

        public List<ReceivingPollRequestRoom> Rooms
        {
            get => _rooms;
            set => _rooms = value ?? throw new ArgumentException("Rooms is required.", nameof(Rooms));
        }
    }
}
