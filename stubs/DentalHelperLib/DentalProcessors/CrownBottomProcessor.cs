// Stand-in for the CAD host's DentalProcessors.CrownBottomProcessor: computes the crown bottom (cement gap, undercut blockout, milling) of the applicable teeth; the computation is the host's geometry kernel.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class CrownBottomProcessor : IProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.CrownBottomProcessorControl";

        // Flags the control sets around FinalizeAction.
        public bool m_FinalizeActionCallsReadaptModels;
        public bool m_FinalizeActionBlocksOutCementGapIfNecessary;
        public bool m_FinalizeActionForceCreateMinThicknessMarkers;

        public bool DisableVisualizePreparationMarginUndercutProblems { get; set; }

        public bool UseUniformAdditionalSpacing { get; set; }

        // Null: the application setting decides.
        public bool? CrownAdditionalSpacingLockXY { get; set; }

        public bool BlockoutAndMillingDisabledAtAllAndCannotBeEnabled { get; set; }

        // Called by the processor when a cement gap brush stroke was applied.
        public Action OnBrushUpdatedCementGap { get; set; }

        public AsyncOperationWatchDog WatchDog { get; set; }

        public ProcessorTestValue UncheckedEulerCharacteristicNumber { get; } = new ProcessorTestValue();

        public ProcessorTestValue Processor_CrownBottom_SelfIntersection_Test { get; } = new ProcessorTestValue();

        public virtual ToothPartType GetCrownBottomType() => ToothPartType.CrownBottom;

        public ToothPart GetCrownBottom(Tooth tooth) => tooth[GetCrownBottomType()];

        public ToothPartTypeCollection GetCrownBottomTypesOfApplicableTeeth() => new ToothPartTypeCollection(GetCrownBottomType());

        // A tooth can be selected when its crown bottom is shown.
        public bool? VisibleForSelection(Tooth tooth) => GetCrownBottom(tooth)?.Visible;

        public List<Tooth> GetApplicableTeeth(List<Tooth> tryTeeth, out int numberOfApplicableTeeth)
        {
            List<Tooth> teeth = GetApplicableTeeth(tryTeeth ?? new List<Tooth>());
            numberOfApplicableTeeth = teeth.Count;
            return teeth;
        }

        public void CleanUpAfterProcessorControlClosed()
        {
        }
    }
}
