/*
 * Room entry of an init response. It holds a non-blank room id and a ulong starting offset. A null
 * or whitespace id throws ArgumentException; any offset, zero included, is accepted.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class ReceivingInitResponsePollRoom
    {
        #region Props

        public string RoomId { get; }
        public ulong StartingAtOffset { get; }

        #endregion

        #region Constructors

        public ReceivingInitResponsePollRoom(string roomId, ulong startingAtOffset)
        {
            RoomId = !string.IsNullOrWhiteSpace(roomId) ? roomId : throw new ArgumentException("Room id is required.", nameof(roomId));
            StartingAtOffset = startingAtOffset;
        }

        #endregion
    }
}
