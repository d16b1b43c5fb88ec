/*
 * Creates an HTTP action invoker retrier; it takes no arguments.
 */
namespace briviNor.Pechkin.Sdk.Internal.Jwt.Net
{
    internal interface IJwtHttpActionInvokerRetrierFactory
    {
        IJwtHttpActionInvokerRetrier Create();
    }
}
