// Stand-in for the CAD host's DentalData.ReconstructionType.
namespace DentalData;

public enum ReconstructionType
{
    None,
    ProductionBlank,
    Prosthesis,
    Final,
    Temporary,
    Connector,
    Denture,
    Ovate,
    PrimaryTooth,
    RemainingDentition,
    Tooth,
    UndefinedTooth,
}
