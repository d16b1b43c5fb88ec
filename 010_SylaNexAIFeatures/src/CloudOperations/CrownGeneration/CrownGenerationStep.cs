namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

internal enum CrownGenerationStep
{
    Unknown,
    Crown,
    // The crown step's result is the output mesh: gRPC sends it as Crown.
    OutputMesh = Crown,
    FeatureLine,
    Error,
}
