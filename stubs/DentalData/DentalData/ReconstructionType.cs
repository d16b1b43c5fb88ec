// Stand-in for the CAD host's DentalData.ReconstructionType: what is made for a tooth (members are added as callers come into the build).
namespace DentalData
{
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
        Pontic_Waxup,
        PreparationSimulationForBarBuilder,
        AnatomicCrown,
        Coping,
        OverpressCrown,
        AnatomicInlay,
        Veneer,
        PrimaryTelescope,
        SecondaryTelescope,
        Abutment,
        AdditionalDrillHole,
        Bar,
        WaxupSecondary,
        BiteSplint,
        PartialFramework,
        MockupTooth,
        PonticTooth,
    }
}
