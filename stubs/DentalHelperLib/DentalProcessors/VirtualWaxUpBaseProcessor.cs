// Stand-in for the CAD host's DentalProcessors.VirtualWaxUpBaseProcessor: builds the virtual wax-up base (virtual gingiva)
// under a bridge from its boundary spline; the geometry is the host's kernel, so a run here starts and ends at once
// without a result.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class VirtualWaxUpBaseProcessor : IProcessor
    {
        public List<Tooth> CurrentBridge { get; set; } = new();
        public ToothPart CurrentBridgeBottom { get; set; }
        public List<ToothPart> CurrentBridgeBases { get; } = new();
        public List<ToothPart> CurrentToothModelParts { get; } = new();
        public string BaseBoundaryMetaDataKey { get; set; }
        public UndoRedoControlInformation UndoRedoControlInformation { get; set; }
        public AsyncOperationWatchDog WatchDog { get; private set; }
        public bool IsRunning { get; private set; }
        public bool IsSuccess { get; private set; }

        // The tooth model's cervical margin as a spline, from its feature labels (the host's); none here.
        public SplineCurveDrawingInterface CreateGingivalMarginSplineFromFeatureLabel(ToothPart toothModel) => null;

        public void UpdatePostheticBase(SplineCurveDrawingInterface boundary)
        {
            WatchDog = new AsyncOperationWatchDog();
            IsSuccess = false;
            IsRunning = false;
        }

        // Builds the base under the bridge down to the wax-up bottom around the parts of the given types; the geometry is the
        // host's kernel, so the run ends at once without a result.
        public void AsyncUpdateProstheticBase(Scene scene, Jaw jaw, List<Tooth> bridge, ToothPart waxupBottom, ToothPartTypeCollection partTypesConsidered, List<ToothPart> excludedParts, float thickness, float cervicalThickness, float morphologicalClosureRadius, AsyncOperationWatchDog watchDog)
        {
            WatchDog = watchDog;
            IsSuccess = false;
            IsRunning = false;
        }

        public void Cancel()
        {
            WatchDog?.Cancel();
            IsRunning = false;
        }
    }
}
