/*
 * A polled message: its ulong offset and its payload as a JsonNode. Unlike the other models, the
 * constructor checks neither value, so Value may be null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Nodes;

namespace briviNor.Pechkin.Sdk.Internal.Api.Requests
{
    [ExcludeFromCodeCoverage]
    internal sealed class ReceivingPollResponseRoomMessage
    {
        #region Properties

        public ulong Offset { get; }
        public JsonNode Value { get; }

        #endregion

        #region Constructors

        public ReceivingPollResponseRoomMessage(ulong offset, JsonNode value)
        {
            Offset = offset;
            Value = value;
        }

        #endregion
    }
}
