// Stand-in for the CAD host's DentalProcessors.VirtualWaxUpBaseProcessor: builds the virtual gingiva/base of a bridge; the computation is the host's geometry kernel.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class VirtualWaxUpBaseProcessor : IProcessor
    {
        public List<Tooth> CurrentBridge { get; set; } = new List<Tooth>();

        public ToothPart CurrentBridgeBottom { get; set; }

        public List<ToothPart> CurrentBridgeBases { get; } = new List<ToothPart>();

        public List<ToothPart> CurrentToothModelParts { get; } = new List<ToothPart>();

        public string BaseBoundaryMetaDataKey { get; set; }

        public UndoRedoControlInformation UndoRedoControlInformation { get; set; }

        public bool IsRunning { get; private set; }

        public bool IsSuccess { get; private set; }

        public AsyncOperationWatchDog WatchDog { get; private set; }

        // The margin is derived from the mesh's feature label by the kernel; none here.
        public SplineCurveDrawingInterface CreateGingivalMarginSplineFromFeatureLabel(ToothPart toothModel)
        {
            return null;
        }

        // Starts the kernel's base computation along the boundary spline.
        public void UpdatePostheticBase(SplineCurveDrawingInterface boundary)
        {
        }

        public void Cancel()
        {
            WatchDog?.Cancel();
            IsRunning = false;
        }
    }
}
