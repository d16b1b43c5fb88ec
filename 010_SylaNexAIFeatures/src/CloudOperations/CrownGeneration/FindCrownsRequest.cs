/*
 * Carries the case labels, both jaw mesh keys and the per-tooth configurations for a crown search.
 */
using Solveren.Rpc.Ai.Crowngeneration.V2;

namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

internal sealed record FindCrownsRequest(
    CaseLabels CaseLabels,
    MeshKey LowerJawMeshKey,
    MeshKey UpperJawMeshKey,
    IReadOnlyList<ToothConfig> ToothConfigs);
