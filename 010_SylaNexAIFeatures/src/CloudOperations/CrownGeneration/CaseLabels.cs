/*
 * Holds six optional case identifiers; any of them may be null, and two records are equal only
 * when all six match.
 */
namespace SylaNex.AIFeatures.CloudOperations.CrownGeneration;

internal record CaseLabels(
    string? ScanDataHashInMemory,
    string? ScanDataHashOriginalFiles,
    string? ProjectGuid,
    string? ProjectName,
    string? OrderId,
    string? PatientGuid);
