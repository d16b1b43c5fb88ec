/*
 * Room entry of an init request. It holds a room id and a latest known offset that may be null. A
 * null or whitespace id throws ArgumentException at construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class ReceivingInitRequestRoom
    {
        #region Props

        public string RoomId { get; }
        public ulong? LatestKnownOffset { get; }

        #endregion

        #region Constructors

        public ReceivingInitRequestRoom(string roomId, ulong? latestKnownOffset)
        {
            RoomId = !string.IsNullOrWhiteSpace(roomId) ? roomId : throw new ArgumentException("Room id is required.", nameof(roomId));
            LatestKnownOffset = latestKnownOffset;
        }

        #endregion
    }
}
