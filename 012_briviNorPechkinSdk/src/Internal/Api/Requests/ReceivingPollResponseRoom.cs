/*
 * One room's poll result: a non-blank room id and its messages. ApiClientRoomPoller takes the last
 * message in list order as its next offset. A null message list throws ArgumentNullException; an
 * empty list is allowed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class ReceivingPollResponseRoom
    {
        public string RoomId { get; }

        public List<ReceivingPollResponseRoomMessage> Messages { get; }

        public ReceivingPollResponseRoom(string roomId, List<ReceivingPollResponseRoomMessage> messages)
        {
            RoomId = !string.IsNullOrWhiteSpace(roomId) ? roomId : throw new ArgumentException("Room id is required.", nameof(roomId));
            Messages = messages ?? throw new ArgumentNullException(nameof(messages));
        }
    }
}
