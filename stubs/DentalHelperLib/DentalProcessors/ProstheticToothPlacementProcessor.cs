// Stand-in for the CAD host's DentalProcessors.ProstheticToothPlacementProcessor: places prosthetic teeth on the jaw.
using DentalBaseDotNet;

namespace DentalProcessors
{
    public class ProstheticToothPlacementProcessor : DentalHelperLib.IProcessor
    {
        // Fitting a disk on the plane to the jaw meshes is the host kernel's; the given start values stay.
        public static void FindDiskCenterAndRadiusForPlaneVisualization(CPlane plane, List<ViewerObject> objects, ref float radius, ref Vec3 center)
        {
        }
    }
}
