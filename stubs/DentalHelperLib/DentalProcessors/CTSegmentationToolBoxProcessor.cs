// Stand-in for the CAD host's DentalProcessors.CTSegmentationToolBoxProcessor: paints a segmentation mask into the DICOM
// volume. The voxel work belongs to the geometry kernel, which is not here: the stand-in keeps the brush strokes of each
// draw (so undo and clear work), and meshing reports Failed.
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class CTSegmentationToolBoxProcessor
    {
        public enum Result
        {
            OK,
            ToSmall,
            Failed,
            CancelledByUser
        }

        public CTSegmentationToolBoxProcessor(DicomSegmentationProcessorBase processor, ToothPartType partTypeToSegment, bool brushUpToAscending)
        {
            Processor = processor;
            PartTypeToSegment = partTypeToSegment;
            BrushUpToAscending = brushUpToAscending;
        }

        public DicomSegmentationProcessorBase Processor { get; }
        public ToothPartType PartTypeToSegment { get; }
        public bool BrushUpToAscending { get; }
        public float MaskTransparency { get; private set; }

        // One list of strokes (mode and location) per draw.
        public List<List<(string Mode, Vec3 Location)>> Draws { get; } = new List<List<(string, Vec3)>>();

        public int GetSegmentationTimeStamp() => Draws.Count;

        public void StartNewDraw() => Draws.Add(new List<(string, Vec3)>());

        public void FinishDraw()
        {
        }

        public void UndoLastBrush()
        {
            if (Draws.Count > 0)
                Draws.RemoveAt(Draws.Count - 1);
        }

        public void ClearSegmentation() => Draws.Clear();

        public void SetMaskTransparency(float transparency) => MaskTransparency = transparency;

        private void Stroke(string mode, Vec3 location)
        {
            if (Draws.Count == 0)
                StartNewDraw();
            Draws[^1].Add((mode, location));
        }

        public void BrushAtLocationBilateral(Vec3 location, double radius, int maxSteps, bool usePreviousIntensityReference, double sensitivity) => Stroke("Bilateral", location);
        public void BrushAtLocationThreshold(Vec3 location, double radius, double lower, double upper) => Stroke("Threshold", location);
        public void BrushAtLocationEraser(Vec3 location, double radius) => Stroke("Eraser", location);
        public void BrushAtLocationBilateralEraser(Vec3 location, double radius, double sensitivity) => Stroke("BilateralEraser", location);

        public void MorhologicalClosing(int radius)
        {
        }

        public void MorhologicalOpening(int radius)
        {
        }

        public Result AddSegmentationMeshToScene(ToothPart part, AsyncOperationWatchDog watchDog, List<Tooth> teeth, OBox3 box, int minimumTriangleCount) => Result.Failed;

        public void DebugSaveSegmentationToNRRD()
        {
        }

        public void DebugLoadSegmentationToNRRD()
        {
        }
    }
}
