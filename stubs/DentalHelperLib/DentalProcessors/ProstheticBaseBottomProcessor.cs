// Stand-in for the CAD host's DentalProcessors.ProstheticBaseBottomProcessor: computes the bottom of a denture base (the computation is the host's geometry kernel).
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ProstheticBaseBottomProcessor : IProcessor
    {
        public List<Tooth> ApplicableTeethLower => ApplicableTeeth.Where(t => t.IsLower == true).ToList();

        public bool RunOnLowerJaw { get; set; }

        public Vec3 InsertionAxis { get; set; } = Vec3.AxisZ;

        public UndoRedoControlInformation UndoRedoControlInformation { get; set; }

        // No base bottom is computed here, so a run never succeeds.
        public bool IsSuccess { get; private set; }

        public bool UndercutsShown { get; private set; }

        public List<ToothPart> GetAllPartsToModify(bool onlyExisting)
        {
            return ApplicableTeeth.SelectMany(t => t.Parts).Distinct().ToList();
        }

        public ToothPart GetPartToModify(Tooth tooth) => tooth[ToothPartType.TOTAL_PROSTHESIS_BASE_BOTTOM];

        public List<ToothPart> GetVisibleParts()
        {
            return ApplicableTeeth.SelectMany(t => t.GetPartsOfTypes(ToothPartTypeCollection.ScanDataOfJaw.Join(new ToothPartTypeCollection(ToothPartType.TOTAL_PROSTHESIS_BASE_BOTTOM)))).Distinct().ToList();
        }

        public void UpdateProstheticBaseBottom()
        {
        }

        public RetVal ApplyOffsetToScanDataForSelectionOnBaseBottom(double offset, FeatureLabel marker, CancellationTokenSource watchDog)
        {
            return RetVal.NOT_INITIALIZED;
        }

        public void SetInsertionDirectionFromView()
        {
            if (GetScene() != null)
                InsertionAxis = -GetScene().ViewDirection;
        }

        public void VisualizeUndercutsOnBottom() => UndercutsShown = true;

        public void ShowUndercuts() => UndercutsShown = true;

        public void HideUndercuts() => UndercutsShown = false;

        public void DestroyVisualizationHelper() => UndercutsShown = false;

        public void InitMeshAcceleratorsForModifiedParts()
        {
        }

        public void Cancel()
        {
        }
    }
}
