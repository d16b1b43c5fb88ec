/*
 * Creates a ConsumeContext, passing the message and offset through unchanged.
 */
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Consuming
{
    [ExcludeFromCodeCoverage]
    internal sealed class ConsumeContextFactory
        : IConsumeContextFactory
    {
        public IConsumeContext Create(Message message, ulong offset)
        {
            return new ConsumeContext(message, offset);
        }
    }
}
