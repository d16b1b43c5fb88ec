// Stand-in for the CAD host's DentalBaseDotNet.DrawStyle3D.
namespace DentalBaseDotNet;

public enum DrawStyle3D
{
    Default,
    Nothing,
    Wires,
    Filled,
    Surface,
    Points,
    Lines,
    Wireframe,
    WireframeAndSolid,
    BackAndFrontFaceDifferentlyLightedDiffuseMaterial,
}
