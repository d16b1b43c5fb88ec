/*
 * Immutable per-tooth record: an Fdi number, nullable type strings, a mesial connector flag and
 * design status.
 */
namespace SylaNex.AIFeatures.CloudOperations.Availability;

public record ToothInfo(
    int Fdi,
    string? ReconstructionType,
    string? ImplantType,
    bool HasMesialConnector,
    string? ResidualDentitionType,
    DesignStatus DesignStatus,
    string? VirtualToothExtractionType);
