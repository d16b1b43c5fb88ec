/*
 * Pairs a message with its room offset for the consume callback; a null message is rejected at
 * construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Consuming
{
    [ExcludeFromCodeCoverage]
    internal sealed class ConsumeContext
        : IConsumeContext
    {
        public ConsumeContext(Message message, ulong offset)
        {
            Message = message ?? throw new ArgumentNullException(nameof(message));
            Offset = offset;
        }

        public Message Message { get; }

        public ulong Offset { get; }
    }
}
