/*
 * Loads a prosthetic plane registration device model for a jaw in a chosen mode, adds it to a
 * scene, and unloads it. Its global coordinate system is set from a matrix or from incisal, left
 * and right points. The occlusal plane is read as a normal, position and pivot, adjusted by CE and
 * BP angles and by height, and mapped to global coordinates. A separate call refreshes the
 * device's viewer objects.
 */
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;

public interface IProstheticPlaneRegistrationDeviceService
{
    /// <summary>
    /// Each mode pairs a device, register or bite fork, with registration or occlusal plane
    /// correction; Debug is a fifth mode.
    /// </summary>
    public enum ProstheticPlaneRegistrationDeviceMode
    {
        ProstheticPlaneRegisterRegistration,
        BiteForkRegistration,
        ProstheticPlaneRegisterOcclusalPlaneCorrection,
        BiteForkOcclusalPlaneCorrection,
        Debug,
    }

    ProstheticPlaneRegistrationDeviceModel LoadModel(IJaw jaw, ProstheticPlaneRegistrationDeviceMode mode);

    void UnloadModel(ProstheticPlaneRegistrationDeviceModel model);

    void AddModelToViewer(ProstheticPlaneRegistrationDeviceModel model, IScene scene, IJaw jaw);

    void SetGlobalCoordinateSystem(ProstheticPlaneRegistrationDeviceModel model, Matrix4 transformation);

    void SetGlobalCoordinateSystemByDefiningThreePoints(ProstheticPlaneRegistrationDeviceModel model, Vec3 incisal, Vec3 left, Vec3 right);

    (Vec3 OcclusalPlaneNormal, Vec3 OcclusalPlanePosition, Vec3 OcclusalPlanePivot) GetInitialOcclusalPlane(ProstheticPlaneRegistrationDeviceModel model);

    Vec3 GetRotationAxisDirectionCE(ProstheticPlaneRegistrationDeviceModel model);

    Vec3 GetRotationAxisDirectionBP(ProstheticPlaneRegistrationDeviceModel model);

    void AdjustAngleBP(ProstheticPlaneRegistrationDeviceModel model, double angle);

    void AdjustAngleCE(ProstheticPlaneRegistrationDeviceModel model, double angle);

    void AdjustOcclusalPlaneHeight(ProstheticPlaneRegistrationDeviceModel model, double height);

    void UpdateProstheticPlaneRegistrationDeviceViewerObjects(ProstheticPlaneRegistrationDeviceModel model);
    
    Matrix4 GetOcclusalPlaneToGlobalCoordinatesMatrix(ProstheticPlaneRegistrationDeviceModel model);
}
