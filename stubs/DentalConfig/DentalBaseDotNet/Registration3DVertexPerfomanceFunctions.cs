// Stand-in for the CAD host's DentalBaseDotNet.Registration3DVertexPerfomanceFunctions, per-vertex helpers of the registration.
namespace DentalBaseDotNet;

public static class Registration3DVertexPerfomanceFunctions
{
    // The deformation weights are per-vertex data of the host's meshes, which are not modelled here.
    public static void CopyDeformationsWeights(ViewerObject from, ViewerObject to)
    {
    }
    public static void SetDeformationsWeightsBelowGivenValueToGivenValue(ViewerObject obj, double value)
    {
    }
}
