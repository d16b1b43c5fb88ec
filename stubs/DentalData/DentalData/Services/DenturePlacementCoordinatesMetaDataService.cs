// Stand-in for the CAD host's DentalData.Services.DenturePlacementCoordinatesMetaDataService: keeps the placement per tooth part in memory.
using System.Runtime.CompilerServices;
using DentalBaseDotNet;

namespace DentalData.Services;

public class DenturePlacementCoordinatesMetaDataService : IDenturePlacementCoordinatesMetaDataService
{
    public static DenturePlacementCoordinatesMetaDataService DefaultInstance { get; } = new DenturePlacementCoordinatesMetaDataService();

    readonly ConditionalWeakTable<ToothPart, DenturePlacementCoordinatesMetaData> saved = new();

    public DenturePlacementCoordinatesMetaData Load(ToothPart toothPart)
        => toothPart != null && saved.TryGetValue(toothPart, out var data) ? data : null;

    public void Save(ToothPart toothPart, Vec3 incisalPoint, CPlane occlusalPlane, CPlane medianPlane, string articulatorFolderName)
        => saved.AddOrUpdate(toothPart, new DenturePlacementCoordinatesMetaData(incisalPoint, occlusalPlane.Normal, medianPlane.Normal, articulatorFolderName));

    public void RemoveMetaData(ToothPart toothPart)
    {
        if (toothPart != null)
            saved.Remove(toothPart);
    }
}
