// Stand-in for the CAD host's DentalProcessors.CopyAndPasteToothProcessor, which copies or mirrors a segmented tooth onto a
// target; its segmentation, placement and pasting run in the host's geometry kernel, so nothing is segmented or pasted here.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class CopyAndPasteToothProcessor : IProcessor
    {
        public enum PasteModeType
        {
            Translation,
            Mirror
        }

        public enum AdditionalSegmentationMode
        {
            None
        }

        // One copied tooth: the scan it was cut from and the segmented part.
        public class Segment
        {
            public ToothPart SourceScan { get; set; }

            public ToothPart SegmentedTooth { get; set; }

            public bool ExtractionModeActive { get; set; }

            // Set by the host's extraction (VirtualToothExtractionProcessor.Extract).
            public bool IsExtracted { get; set; }

            // The host puts the extracted area of the scan back; here the segment is only marked not extracted.
            public void UndoExtraction()
            {
                IsExtracted = false;
            }
        }

        public Segment ActiveSegment { get; set; }

        public ToothPart SegmentedTooth => ActiveSegment?.SegmentedTooth;

        public List<ToothPart> SegmentedTeeth { get; } = new List<ToothPart>();

        public ToothPart SourceScandata => ActiveSegment?.SourceScan;

        public SplineCurveDrawingInterface SegmentMargin { get; set; }

        public MouseFollowObject MouseFollowObject { get; set; }

        public string CreateSegmentError { get; set; }

        public List<ObjectPartInfo> ObjectsUnderMouseOnClick { get; set; }

        public ToothPartType CurrentTargetType { get; set; }

        public bool IsSegmented { get; set; }

        public bool IsMirrorModeSuggested { get; set; }

        public bool RestoreFromProvisionalCorrection { get; set; }

        public PasteModeType PasteMode { get; set; }

        public UndoRedoControlInformation UndoRedoControlInformation { get; set; }

        public ToothPartTypeCollection DefaultInvisibleToothParts { get; } = new ToothPartTypeCollection();

        public ToothPartTypeCollection SourceInputParts { get; } = new ToothPartTypeCollection();

        public ToothPartTypeCollection SourceReconstructionInputParts { get; } = new ToothPartTypeCollection();

        public ToothPartTypeCollection GetSourceInputParts() => SourceInputParts;

        public ToothPartTypeCollection GetSourceReconstructionInputParts() => SourceReconstructionInputParts;

        // The last click location kept for debugging; none is kept here.
        public Vec3? GetClickLocationForDebugging() => null;

        // Segmenting a tooth from the scan is geometry work: nothing is segmented, so it fails.
        public bool CreateSegment() => false;

        public bool CreateSegment(AdditionalSegmentationMode mode, ToothPart clickPart, Vec3 clickLocation, bool noClickPart) => false;

        public bool InteractiveProcessAction(ToothPart clickPart, Vec3 clickLocation) => false;

        // Pasting builds a new mesh; none is built, so there is no result.
        public ToothPart CopyAndPaste(ToothPart source, bool rawMode) => null;

        public ToothPart CopyAndPaste(bool rawMode) => null;

        public void CopyReconstruction(ToothPart part)
        {
        }

        public void StoreWeightToFeatureLabel()
        {
        }

        public void ClearCorrection()
        {
        }

        public void ClearMargin()
        {
            SegmentMargin?.ClearControlPoints();
        }

        public void Clear()
        {
            ActiveSegment = null;
            SegmentedTeeth.Clear();
            IsSegmented = false;
        }

        public void FinalizeCurrentSegment()
        {
        }

        public void UnfinalizeCurrentSegment()
        {
        }
    }
}
