// Stand-in for the CAD host's DentalData.ArticulatorMovementType, the movement an articulator result was simulated for.
namespace DentalData;

public enum ArticulatorMovementType
{
    AllChewingMovements,
    ProtrusiveTwoPointMotion,
    LaterotrusionMotion,
    VirtualDynamicImprint_VirtualAntagonist,
    LarsonsRuleHigherPoint,
    JawMovementPath,
    Protrusion,
    LaterotrusionRight,
    LaterotrusionLeft,
    Retrusion,
}
