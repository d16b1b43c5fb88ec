using System.IO;
using System.Xml.Serialization;
using DentalData.Services;
using static DentalData.Services.IArtiRegisterMetaDataService;

namespace DentalProcessors.Models.Articulator;

/// <summary>
/// Keeps the articulator registration settings in the mesh meta data of a part, one key per value.
/// </summary>
internal class ArtiRegisterMetaDataService : IArtiRegisterMetaDataService
{
    /// <summary>
    /// One key per value. The bool is stored as an int: 1 for true, 0 for false.
    /// </summary>
    public void SaveToMetaData(ArtiRegisterSettings settings, ToothPart toothPartForStorage)
    {
        toothPartForStorage.SetMeshData_Double(PreCollapseFromQualityMetaDataName, settings.PreCollapseFromQuality);
        toothPartForStorage.SetMeshData_Double(PreCollapseFromEdgeLengthMetaDataName, settings.PreCollapseFromEdgeLength);
        toothPartForStorage.SetMeshData_Double(PreCollapseToQualityMetaDataName, settings.PreCollapseToQuality);
        toothPartForStorage.SetMeshData_Double(PreCollapseToEdgeLengthMetaDataName, settings.PreCollapseToEdgeLength);
        toothPartForStorage.SetMeshData_Double(MaxDistanceDefaultMetaDataName, settings.MaxDistanceDefault);
        toothPartForStorage.SetMeshData_Double(OverlapFactorDefaultMetaDataName, settings.OverlapFactorDefault);
        toothPartForStorage.SetMeshData_Double(PointRegistrationRadiusMetaDataName, settings.PointRegistrationRadius);
        toothPartForStorage.SetMeshData_Int(SurfaceNormalsMayBeInvertedMetaDataName, settings.SurfaceNormalsMayBeInverted ? 1 : 0);
    }

    /// <summary>Null when the part holds no settings.</summary>
    public ArtiRegisterSettings LoadFromMetaData(ToothPart toothPartForStorage)
    {
        // The presence of MaxDistanceDefault marks stored settings; any other missing value reads
        // as 0.
        if (toothPartForStorage.GetMeshData_Double(MaxDistanceDefaultMetaDataName) is not double maxDistance)
        {
            return null;
        }
        return new ArtiRegisterSettings
        {
            PreCollapseFromQuality = toothPartForStorage.GetMeshData_Double(PreCollapseFromQualityMetaDataName) ?? 0,
            PreCollapseFromEdgeLength = toothPartForStorage.GetMeshData_Double(PreCollapseFromEdgeLengthMetaDataName) ?? 0,
            PreCollapseToQuality = toothPartForStorage.GetMeshData_Double(PreCollapseToQualityMetaDataName) ?? 0,
            PreCollapseToEdgeLength = toothPartForStorage.GetMeshData_Double(PreCollapseToEdgeLengthMetaDataName) ?? 0,
            MaxDistanceDefault = maxDistance,
            OverlapFactorDefault = toothPartForStorage.GetMeshData_Double(OverlapFactorDefaultMetaDataName) ?? 0,
            PointRegistrationRadius = toothPartForStorage.GetMeshData_Double(PointRegistrationRadiusMetaDataName) ?? 0,
            SurfaceNormalsMayBeInverted = toothPartForStorage.GetMeshData_Int(SurfaceNormalsMayBeInvertedMetaDataName) == 1,
        };
    }

    /// <summary>Reads the settings from an XML file into the part; false when the file is missing or unreadable.</summary>
    public bool LoadFromFileToPart(string fileName, ToothPart tp)
    {
        // Only I/O, access and deserialization errors (InvalidOperationException from
        // XmlSerializer) give false; other exceptions propagate.
        try
        {
            using var stream = File.OpenRead(fileName);
            // Overwrites any settings already stored on the part.
            SaveToMetaData((ArtiRegisterSettings)new XmlSerializer(typeof(ArtiRegisterSettings)).Deserialize(stream), tp);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            return false;
        }
    }
}
