/*
 * Stateless singleton with a private constructor; each Create returns a fresh retrier, so retry
 * counts start at zero per request.
 */
using System.Diagnostics.CodeAnalysis;

namespace briviNor.Pechkin.Sdk.Internal.Jwt.Net
{
    [ExcludeFromCodeCoverage]
    internal sealed class JwtHttpActionInvokerRetrierFactory
        : IJwtHttpActionInvokerRetrierFactory
    {
        public static JwtHttpActionInvokerRetrierFactory Instance { get; } = new JwtHttpActionInvokerRetrierFactory();

        private JwtHttpActionInvokerRetrierFactory()
        {
        }

        public IJwtHttpActionInvokerRetrier Create()
        {
            return new JwtHttpActionInvokerRetrier();
        }
    }
}
