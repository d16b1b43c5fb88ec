namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

/// <summary>
/// Unknown is the zero value and so the default.
/// </summary>
internal enum CrownGenerationStep
{
    Unknown,
    Crown,
    FeatureLine,
    OutputMesh,
    Error,
}
