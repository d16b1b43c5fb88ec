/*
 * Tells a JWT provider which token, if any, is being replaced.
 */
namespace briviNor.Pechkin.Sdk
{
    public interface IJwtProviderContext
    {
        string KnownJwt { get; }
        bool HasKnownJwt { get; }
    }
}
