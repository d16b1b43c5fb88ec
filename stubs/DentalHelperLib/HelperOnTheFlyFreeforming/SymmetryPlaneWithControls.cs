// Stand-in for the CAD host's HelperOnTheFlyFreeforming.SymmetryPlaneWithControls: a symmetry plane the user moves with its controls.
using DentalBaseDotNet;

namespace HelperOnTheFlyFreeforming;

public class SymmetryPlaneWithControls
{
    public Vec3 Origin { get; set; }

    public Vec3 Normal { get; set; }
}
