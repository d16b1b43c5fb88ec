/*
 * Exposes the message being consumed together with its ulong offset.
 */
namespace briviNor.Pechkin.Sdk
{
    public interface IConsumeContext
    {
        Message Message { get; }
        ulong Offset { get; }
    }
}
