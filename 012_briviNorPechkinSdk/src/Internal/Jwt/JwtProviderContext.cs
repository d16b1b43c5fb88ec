/*
 * Immutable context for one provider call; HasKnownJwt is true exactly when a non-null token is
 * being replaced, and false on JwtCache's first fetch.
 */
namespace briviNor.Pechkin.Sdk.Internal.Jwt
{
    internal sealed class JwtProviderContext : IJwtProviderContext
    {
        private readonly string _knownJwt;

        public JwtProviderContext(string knownJwt)
        {
            _knownJwt = knownJwt;
        }

        public string KnownJwt => _knownJwt;
        public bool HasKnownJwt => _knownJwt != null;
    }
}
