
/*
 * Bundles upper and lower jaw mesh keys, a list of tooth configs, an Iid and an export mode into
 * one value.
 */
namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

internal record MultiCrownGenerationRequest(
    MeshKey UpperJawMeshKey,
    MeshKey LowerJawMeshKey,
    IReadOnlyList<ToothConfig> ToothConfigs,
    Iid Iid,
    AIDesign3DPreviewExportMode ExportMode);
