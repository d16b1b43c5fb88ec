/*
 * Request body holding a list of room entries. The list starts empty and the setter rejects null
 * with ArgumentException, so Rooms is never null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class ReceivingInitRequest
    {
        #region Fields

        private List<ReceivingInitRequestRoom> _rooms = new List<ReceivingInitRequestRoom>();

        #endregion

        public List<ReceivingInitRequestRoom> Rooms
        {
            get => _rooms;
            set => _rooms = value ?? throw new ArgumentException("Rooms is required.", nameof(Rooms));
        }
    }
}
