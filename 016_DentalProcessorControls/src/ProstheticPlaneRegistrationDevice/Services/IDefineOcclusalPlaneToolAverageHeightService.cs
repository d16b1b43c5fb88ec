/*
 * Computes an average height delta of upper and lower positions against a plane, manages scene
 * helper visuals for two points, and saves, loads or removes a position in tooth part metadata.
 */
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;

public interface IDefineOcclusalPlaneToolAverageHeightService
{
    public double ComputeAverageHeightDelta(CPlane plane, Vec3 positionUpper, Vec3 positionLower);

    void AddOrUpdateVisualHelpersInScene(Scene scene, CPlane plane, Vec3 point1, Vec3 point2);

    void RemoveVisualHelpersInScene(Scene scene);

    void HideVisualHelpersInScene(Scene scene);

    void ShowVisualHelpersInScene(Scene scene);

    void SavePositionToMetaData(ToothPart tp, Vec3 pos);

    Vec3 LoadPositionFromMetaData(ToothPart tp);

    void RemovePositionFromMetadata(ToothPart tp);
}
