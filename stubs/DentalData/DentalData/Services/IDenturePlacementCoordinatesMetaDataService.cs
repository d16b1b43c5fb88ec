// Stand-in for the CAD host's DentalData.Services.IDenturePlacementCoordinatesMetaDataService.
using DentalBaseDotNet;

namespace DentalData.Services;

public interface IDenturePlacementCoordinatesMetaDataService
{
    DenturePlacementCoordinatesMetaData Load(ToothPart toothPart);
    void Save(ToothPart toothPart, Vec3 incisalPoint, CPlane occlusalPlane, CPlane medianPlane, string articulatorFolderName);
    void RemoveMetaData(ToothPart toothPart);
}
