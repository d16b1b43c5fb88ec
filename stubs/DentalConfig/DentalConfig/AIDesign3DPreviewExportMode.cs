// Stand-in for the CAD host's 3D design preview export setting values (DentalConfig.AIDesign3DPreviewExportMode).
namespace DentalConfig;

/// <summary>
/// How the cloud exports the 3D design previews of a job (the AIDesign3DPreviewExportMode setting).
/// </summary>
public enum AIDesign3DPreviewExportMode
{
    Disabled,
    OverwriteMeshes,
    AppendNew,
    AppendNewWithIndices,
}
