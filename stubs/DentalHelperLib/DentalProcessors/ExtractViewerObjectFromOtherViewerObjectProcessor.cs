// Stand-in for the CAD host's DentalProcessors.ExtractViewerObjectFromOtherViewerObjectProcessor: cuts a marked region
// (by brush or by border spline) out of an input mesh. The mesh operations belong to the geometry kernel, which is not
// here: they change nothing, and detection and extraction report UNKNOWN_ERROR.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ExtractViewerObjectFromOtherViewerObjectProcessor : IProcessor
    {
        [Flags]
        public enum ExtractionModes
        {
            None = 0,
            Spline = 1,
            Brush = 2
        }

        public const int MarkFeatureLabel = 1;

        private int _savedSteps;

        public ExtractionModes SupportedExtractionModes { get; set; } = ExtractionModes.Spline | ExtractionModes.Brush;
        public ExtractionModes ExtrationMode { get; private set; }
        public bool UseBrushApproach => ExtrationMode == ExtractionModes.Brush;
        public bool UseSplineApproach => ExtrationMode == ExtractionModes.Spline;
        public ToothPart InputMesh { get; set; }
        public ToothPart OutputMesh { get; set; }
        public bool RegionMarked { get; set; }
        public bool SplineBackup { get; set; }
        public bool BrushBackup { get; set; }
        public int BrushTextureId { get; set; }
        public UndoRedoControlInformation UndoRedoControlInformation { get; set; }
        public GuideDesignInformation GuideDesignInformation { get; } = new GuideDesignInformation();
        public bool Finalized { get; private set; }
        public int CurrentStep { get; private set; }

        public ExtractionModes GetSupportedExtractionModes() => SupportedExtractionModes;
        public ToothPart GetInputMesh() => InputMesh;
        public ToothPart GetOutputMesh() => OutputMesh;
        public bool IsRegionMarked() => RegionMarked;
        public bool SplineBackupExists() => SplineBackup;
        public bool BrushBackupExists() => BrushBackup;

        public bool SetExtractionMode(ExtractionModes mode)
        {
            if ((SupportedExtractionModes & mode) == 0 || mode == ExtrationMode)
                return false;
            ExtrationMode = mode;
            return true;
        }

        public void CleanupMesh() => OutputMesh = null;
        public void RemoveMarkingTexture() => RegionMarked = false;
        public void ClearSplineCurves() => RegionMarked = false;
        public void DeleteSplineCurves() => RegionMarked = false;
        public void PrepareAction() { }
        public void FinalizeAction() => Finalized = true;
        public void RestoreAndSetupSplineCurve() { }
        public void ConvertBrushRegionToBorderSplineCurve() { }
        public void ConvertBorderSplineCurveToBrushRegion(CancellationTokenSource watchDog) { }
        public void StoreDeformationWeights(int index) { }
        public void RestoreDeformationWeightsFromMetaData() { }
        public void HideSelection() { }
        public void ShowSelection() { }
        public void OnMouseDoubleClick() { }
        public RetVal AutomaticallyDetectBorderSplineCurve(CancellationTokenSource watchDog) => RetVal.UNKNOWN_ERROR;
        public RetVal ExtractBrushMethod(CancellationTokenSource watchDog) => RetVal.UNKNOWN_ERROR;
        public RetVal ExtractSplineMethod(CancellationTokenSource watchDog) => RetVal.UNKNOWN_ERROR;

        public void SaveStep()
        {
            _savedSteps = ++CurrentStep;
        }

        public void UndoStep()
        {
            if (CurrentStep > 0)
                CurrentStep--;
        }

        public void RedoStep()
        {
            if (CurrentStep < _savedSteps)
                CurrentStep++;
        }
    }
}
