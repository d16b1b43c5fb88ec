// Stand-in for the CAD host's DentalBaseDotNet.MouseColliderState: whether a viewer object takes mouse hits.
namespace DentalBaseDotNet
{
    public enum MouseColliderState
    {
        Unset,
        Enabled,
        Disabled
    }
}
