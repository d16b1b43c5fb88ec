// Stand-in for the CAD host's DentalProcessors.PreparationMarginProcessor: defines the preparation margin of a tooth (detected, drawn or repaired) and cuts the tooth part along it; the cutting is the host's geometry kernel.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class PreparationMarginProcessor : IProcessor
    {
        // The tab the margin step opens with (ApplicationSettings.PreparationMarginDefaultTab).
        public static class DefaultTab
        {
            public const int DRAWING = 2;
        }

        public MeshCurveObjectDotNet m_PreparationMargin;
        public SplineCurveDrawingInterface m_DrawInterfaceFreeClosed;
        public UndoRedoControlInformation m_UndoInformationForDrawingInterface;
        public PreparationMarginRepairEditObject m_RepairEditObject;
        public DateTime m_TimeWhenRepairObjectLastAdoptedChanges;

        public Tooth CurrentTooth { get; set; }

        public Vec3 PreparationMarginAxis { get; set; } = Vec3.NaN;

        public bool AcceptedAutomatically { get; set; }
        public int AcceptedAutomaticallyCount { get; set; }

        public bool? ImportedMarginFromAIWasUsed { get; set; }
        public bool ImportedMarginFromAIShouldBeUsedNextTime { get; set; }

        // The last repaired scan part the processor generated.
        public WeakReference<ToothPart> GenerateToothPartLastResultRepairedToothScanRef { get; set; }
        public bool RepairedMeshWasSaved { get; set; }
        // The scan part as it was before the repair tool changed it.
        public ToothPart PartBeforeRepair { get; set; }

        // The scene and data model the margin export reads.
        public Scene CurrentScene => GetScene();
        public DentalDataModel DataModel { get; set; } = new();

        public void SetConstructionParam(Tooth tooth, ConstructionParam param, double? value) => tooth.SetConstructionParam(param, value);

        // The type of tooth part the step generates for the tooth.
        public ToothPartType DetermineGenerateToothPartType(Tooth tooth) => ToothPartType.PreparationMargin;

        public Vec3 GetAxisInsertionForTooth(Tooth tooth) => tooth?.AxisInsertion ?? Vec3.NaN;

        public bool IsAxisInsertionDefinedForTooth(Tooth tooth) => tooth != null && !tooth.AxisInsertion.isNaN_Or_Infinity && !tooth.AxisInsertion.isZeroVector;

        // The margin imported for the current tooth (from a design or an AI finish line), if any.
        public ToothPart GetImportedMarginPart() => CurrentTooth?[ToothPartType.DesignFinishLines] ?? CurrentTooth?[ToothPartType.ImportedMarginFromAI];

        // The detection is the host's; no margin is guessed here.
        public MeshCurveObjectDotNet GuessInitialMargin(Tooth tooth, object hint) => null;

        // A copy of the part to show while the margin is repaired; the cutting is the host's, so none is made here.
        public ToothPart CreateTemporaryMarker(ToothPart part) => null;

        // Shows the surface behind the marker around the drawn point; no rendering here.
        public void PeekThrough(ToothPart marker, ViewerObject target, Vec3 reference, Vec3 mouse, FeatureLabel label)
        {
        }

        // The margin of the tooth goes to the other parts of the case; nothing listens here.
        public Task SendFinishSignal(Tooth tooth, DentalModelBase.JawPart jawPart, bool force) => Task.CompletedTask;

        // The tasks that export the margin of the tooth; none here.
        public List<Task> GetExportPrepMarginActions(List<Tooth> teeth, Tooth tooth) => new();

        public void PreCalculateDistanceToAntagonist(Tooth tooth)
        {
        }

        // Takes the AI margin imported for the tooth (sets ImportedMarginFromAIWasUsed when it did); the import is the host's.
        public void UseImportedMarginFromAI(Tooth tooth)
        {
        }

        // The tooth part cut along a drawn line, a detected margin, or the repaired scan; the cutting is the host's geometry kernel, so none is cut here.
        public ToothPart CutAlongDrawLine(Tooth tooth, SplineCurveDrawingInterface drawLine, bool writeFeaturesToScanData) => null;

        public ToothPart CutAlongPreparationMargin(Tooth tooth, MeshCurveObjectDotNet margin, bool writeFeaturesToScanData) => null;

        public ToothPart GenerateRepairedToothPart(Tooth tooth, bool writeFeaturesToScanData) => null;

        // Whether the margin fits the margins of the other teeth; the check is the host's.
        public static bool CheckPreparationIsConsistentWithOtherTeeth(Tooth tooth, ViewerObject marginOrDrawing, bool checkNeighbors, bool showMessage) => true;

        // Asks the user what to do about an inconsistent margin: 0 keep it, 1 cancel; the dialog is the host's, so it cancels.
        public static int ShowPreparationIsConsistentWithOtherTeethMessage() => 1;

        public void SetAxisInsertionForTooth(Tooth tooth, Vec3 axis) => tooth.AxisInsertion = axis;
}
}
