// Stand-in for the CAD host's DentalBaseDotNet.FreeformCenterPointType: where a freeform stroke is centred.
namespace DentalBaseDotNet
{
    public enum FreeformCenterPointType
    {
        MousePosition,
        Point,
        ObjectLocation
    }
}
