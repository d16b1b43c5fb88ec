// Stand-in for the CAD host's DentalProcessors.BoneReductionProfileProcessor: reduces the jaw bone by the masks of its profile controller (the cut is the host's geometry kernel).
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class BoneReductionProfileProcessor : ImplantPlanningProcessorBase, IReductionProfileProcessor
    {
        public bool UserDecidedToDoBoneReduction { get; set; }

        public ReductionProfileController ProfileController { get; } = new ReductionProfileController();

        public ImplantPlanningCollisionDetection CollisionDetection { get; } = new ImplantPlanningCollisionDetection();

        public ToothPartType ReductionInputToothPartType => ToothPartType.MaxillaJoinedIgnoredParts;

        public List<ToothPart> RiskStructures { get; } = new List<ToothPart>();

        public IEnumerable<ToothPart> GetRiskStructures() => RiskStructures;

        public void RunCollisionDetection(bool isUpperJaw)
        {
        }

        // No geometry kernel here: nothing is cut.
        public RetVal RunReduction(ToothPart input, bool isLowerJaw, AsyncOperationWatchDog watchDog) => RetVal.NOT_INITIALIZED;

        public void RevertReduction(JawType jaw)
        {
        }
    }
}
