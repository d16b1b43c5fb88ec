/*
 * Context handed to a JWT provider: a known JWT and whether one exists.
 */
namespace briviNor.Pechkin.Sdk
{
    public interface IJwtProviderContext
    {
        string KnownJwt { get; }
        bool HasKnownJwt { get; }
    }
}
