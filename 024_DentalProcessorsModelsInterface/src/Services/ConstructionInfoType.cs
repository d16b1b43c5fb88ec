namespace DentalProcessors.Models.Interface.Services;

/// <summary>
/// Specifies which construction info family a caller wants to export.
/// </summary>
public enum ConstructionInfoType
{
    /// <summary>
    /// Disables the operation.
    /// </summary>
    Disabled = -1,

    /// <summary>
    /// Construction information for a crown, bridge, implant abutment, or any other
    /// standard dental restoration.
    /// </summary>
    Construction = 0,

    /// <summary>
    /// Construction information for a model part.
    /// </summary>
    ModelInfo = 1,

    /// <summary>
    /// Construction information for a scan.
    /// </summary>
    ScanInfo = 2,

    /// <summary>
    /// Construction information for a partial part.
    /// </summary>
    PartialInfo = 3,

    /// <summary>
    /// Construction information for a surgical guide part.
    /// </summary>
    SurgicalGuideInfo = 4
}
