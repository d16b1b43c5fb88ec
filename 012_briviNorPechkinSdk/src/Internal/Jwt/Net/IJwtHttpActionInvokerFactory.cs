/*
 * Creates an action invoker; cookies is false unless the caller passes true.
 */
namespace briviNor.Pechkin.Sdk.Internal.Jwt.Net
{
    internal interface IJwtHttpActionInvokerFactory
    {
        IJwtHttpActionInvoker Create(bool cookies = false);
    }
}
