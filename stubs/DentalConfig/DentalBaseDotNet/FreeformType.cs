// Stand-in for the CAD host's DentalBaseDotNet.FreeformType: how a freeform brush changes a mesh.
namespace DentalBaseDotNet
{
    public enum FreeformType
    {
        None,
        AdaptivMinErrorErrorFunction
    }
}
