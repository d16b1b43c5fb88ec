// Stand-in for the CAD host's DentalData.ArticulatorMovementType: the kind of an articulator movement (members are added as callers come into the build).
namespace DentalData
{
    public enum ArticulatorMovementType
    {
        LarsonsRuleHigherPoint,
        JawMovementPath,
    }
}
