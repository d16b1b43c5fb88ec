// Stand-in for the CAD host's DentalProcessors.VoxelationDicomSegmentationDataManager: what is known of a DICOM segmentation.
namespace DentalProcessors
{
    public class VoxelationDicomSegmentationDataManager
    {
        public bool HasSegmentation { get; set; }
        public bool IsCreatedAutomatically { get; set; }
        public double IsosurfaceThresholdUsedForAutomaticJawboneSegmentation { get; set; }
        public bool? IsModifiedManually { get; set; }
    }
}
