/*
 * Builds a consume context from a message and its offset.
 */
namespace briviNor.Pechkin.Sdk.Internal.Consuming
{
    internal interface IConsumeContextFactory
    {
        IConsumeContext Create(Message message, ulong offset);
    }
}
