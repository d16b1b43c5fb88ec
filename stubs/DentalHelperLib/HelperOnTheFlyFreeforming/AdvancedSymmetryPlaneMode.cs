// Stand-in for the CAD host's HelperOnTheFlyFreeforming.AdvancedSymmetryPlaneMode: how the on-the-fly symmetry mirrors the teeth.
namespace HelperOnTheFlyFreeforming;

public enum AdvancedSymmetryPlaneMode
{
    none,
    keepExactShapeManual,
    keepPlaneSymmetricManual,
    keepPlaneSymmetricUperJawOnlyManual,
    keepPlaneSymmetricPerJawManual
}
