/*
 * Declares how registration settings are kept on a tooth part: SaveToMetaData stores an
 * ArtiRegisterSettings on the given part, LoadFromMetaData builds one back from a part, and
 * LoadFromFileToPart fills a part from a named file and reports the outcome as a bool.
 */
namespace DentalData.Services;

public interface IArtiRegisterMetaDataService
{
    /// <summary>
    /// Eight string keys, each value prefixed with the service name.
    /// </summary>
    public const string PreCollapseFromQualityMetaDataName = "ArtiRegisterMetaDataService.PreCollapseFromQualityMetaDataName";
    public const string PreCollapseFromEdgeLengthMetaDataName = "ArtiRegisterMetaDataService.PreCollapseFromEdgeLength";
    public const string PreCollapseToQualityMetaDataName = "ArtiRegisterMetaDataService.PreCollapseToQuality";
    public const string PreCollapseToEdgeLengthMetaDataName = "ArtiRegisterMetaDataService.PreCollapseToEdgeLength";
    public const string MaxDistanceDefaultMetaDataName = "ArtiRegisterMetaDataService.MaxDistanceDefault";
    public const string OverlapFactorDefaultMetaDataName = "ArtiRegisterMetaDataService.OverlapFactorDefault";
    public const string PointRegistrationRadiusMetaDataName = "ArtiRegisterMetaDataService.PointRegistrationRadius";
    public const string SurfaceNormalsMayBeInvertedMetaDataName = "ArtiRegisterMetaDataService.SurfaceNormalsMayBeInverted";

    void SaveToMetaData(ArtiRegisterSettings settings, ToothPart toothPartForStorage);
    ArtiRegisterSettings LoadFromMetaData(ToothPart toothPartForStorage);
    bool LoadFromFileToPart(string fileName, ToothPart tp);
}
