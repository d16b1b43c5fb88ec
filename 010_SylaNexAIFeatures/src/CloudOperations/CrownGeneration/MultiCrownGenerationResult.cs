/*
 * Positional record carrying the step, missing tooth, output mesh key, info JSON, error
 * information, request ID and config.
 */
namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

record MultiCrownGenerationResult(CrownGenerationStep GenerationStep, ToothNumber MissingToothNo,
    MeshKey OutputMeshKey, string OutputInfoJson, CrownProposalErrorInformation ErrorInformation, string RequestId,
    CrownGenerationConfig Config);
