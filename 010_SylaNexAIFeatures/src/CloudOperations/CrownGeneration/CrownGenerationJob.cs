/*
 * Bundles a crown generation job's id, status, results, originating request and info text.
 */
namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

internal record CrownGenerationJob(
    string Id,
    CrownGenerationJobStatus Status,
    IReadOnlyList<MultiCrownGenerationResult> Results,
    MultiCrownGenerationRequest Request,
    string Info) : IJobId;
