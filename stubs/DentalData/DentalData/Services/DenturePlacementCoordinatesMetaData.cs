// Stand-in for the CAD host's DentalData.Services.DenturePlacementCoordinatesMetaData: the saved occlusal/median plane placement of a denture.
using DentalBaseDotNet;

namespace DentalData.Services
{
    public record DenturePlacementCoordinatesMetaData(Vec3 IncisalPoint, Vec3 OcclusalPlaneNormal, Vec3 MedianPlaneNormal, string ArticulatorFolderName)
    {
        public Vec3 MedianPlaneNormal { get; set; } = MedianPlaneNormal;
    }
}
