/*
 * Pairs a named crown generation feature with the status requested for it.
 */
using Solveren.Rpc.Ai.Crowngeneration.V2;

namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

public record CrownGenerationFeatureFlag(
    string FeatureName,
    FeatureStatus FeatureStatus);
