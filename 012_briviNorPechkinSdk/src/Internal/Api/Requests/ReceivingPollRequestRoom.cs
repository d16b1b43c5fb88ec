/*
 * Room entry of a poll request. It holds a non-blank room id, the offset to poll from and a
 * settable Context string, which ApiClientRoomPoller leaves unset.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class ReceivingPollRequestRoom
    {
        public string RoomId { get; }
        public ulong Offset { get; }
        public string Context { get; set; }

        public ReceivingPollRequestRoom(string roomId, ulong offset)
        {
            RoomId = !string.IsNullOrWhiteSpace(roomId) ? roomId : throw new ArgumentException("Room id is required.", nameof(roomId));
            Offset = offset;
        }
    }
}
