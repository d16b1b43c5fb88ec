// Stand-in for the CAD host's DentalBaseDotNet.Registration3D, the best-fit registration of the geometry kernel.
// There is no geometry kernel here: no registration can be computed, which the result says (NaN).
namespace DentalBaseDotNet;

public static class Registration3D
{
    public static double BestFitRegistration(ViewerObject target, ViewerObject moving, ref Matrix4 matrix, Registration3DSettings settings, AsyncOperationWatchDog watchDog)
        => double.NaN;
}
