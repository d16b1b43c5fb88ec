namespace DentalProcessors.Models.Interface.TiltProject.Services;

/// <summary>
/// Validates the occlusal orientation of jaw scans
/// and computes a transformation to align them.
/// </summary>
public interface ITiltProjectOrientationCheckerService
{
    /// <summary>
    /// Item1 holds the check result and Item2 the alignment transform, and the other overload takes
    /// the occlusal axis instead of teeth.
    /// </summary>
    Tuple<bool, Matrix4> VerifyScanOrientation(List<ToothPart> jawScans, List<Tooth> teethForOcclusalAxisEstimation);
    
    Tuple<bool, Matrix4> VerifyScanOrientation(List<ToothPart> jawScans, Vec3 axisOcclusalEst);
}
