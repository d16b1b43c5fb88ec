// Stand-in for the CAD host's settings marker (welnodor.ExpandPathVariablesToFullPathAttribute): the path setting holds environment variables to expand.
namespace welnodor
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class ExpandPathVariablesToFullPathAttribute : Attribute
    {
    }
}
