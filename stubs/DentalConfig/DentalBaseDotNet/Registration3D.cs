// Stand-in for the CAD host's DentalBaseDotNet.Registration3D, the best-fit registration of the geometry kernel.
// There is no geometry kernel here: no registration can be computed, which the result says (NaN).
namespace DentalBaseDotNet;

public static class Registration3D
{
    public static double BestFitRegistration(ViewerObject target, ViewerObject moving, ref Matrix4 matrix, Registration3DSettings settings, AsyncOperationWatchDog watchDog)
        => double.NaN;

    // Fits a rigid matrix through point pairs and returns its error; the host's registration kernel fits it, so none here (NaN).
    public static double PointToPointRegistration(List<KeyValuePair<Vec3, Vec3>> pointPairs, ref Matrix4 matrix, bool allowScaling = false) => double.NaN;
}
