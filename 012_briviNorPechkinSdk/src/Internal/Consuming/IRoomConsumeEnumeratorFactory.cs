/*
 * Creates a room consume enumerator from the caller's consume arguments.
 */
namespace briviNor.Pechkin.Sdk.Internal.Consuming
{
    internal interface IRoomConsumeEnumeratorFactory
    {
        IRoomConsumeEnumerator Create(ConsumeArgs args);
    }
}
