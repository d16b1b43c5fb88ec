// Stand-in for the CAD host's DentalBaseDotNet.MouseColliderState: what of an object the mouse can hit.
namespace DentalBaseDotNet
{
    public enum MouseColliderState
    {
        None,
        OnlyMesh
    }
}
