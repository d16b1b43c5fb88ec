// Stand-in for the CAD host's DentalData.SolverenOrtho.Model.ToothIntegrity: the prescribed state of a tooth.
namespace DentalData.SolverenOrtho.Model;

public enum ToothIntegrity
{
    Residual,
    PreviouslyReconstructed,
    MissingOmit,
    ReplacementPlanned,
    RestorativePlanned,
    Sound,
    CrownMissing,
    CrownAndRootMissing,
    RootMissing,
    Missing,
}
