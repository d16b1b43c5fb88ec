// Stand-in for the CAD host's DentalProcessors.JawboneSegmentationProcessor: segments the jaw bone of a DICOM scan. The
// voxel work belongs to the geometry kernel, which is not here: the stand-in keeps the settings it is given and has a
// segmentation only once one was created.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class JawboneSegmentationProcessor : DicomSegmentationProcessorBase
    {
        private readonly VoxelationDicomSegmentationDataManager _segmentationDataManager = new VoxelationDicomSegmentationDataManager();

        public bool UserDecidedToDoBoneSegmentation { get; set; }

        public VoxelationDicomSegmentationDataManager GetVoxelationDicomSegmentationDataManager() => _segmentationDataManager;

        public bool HasSegmentation() => _segmentationDataManager.HasSegmentation;

        // Creates the segmentation with the downloaded models at the threshold; without models nothing is created.
        public void CreateSegmentation(ReadOnlyMemory<byte>[] models, float threshold)
        {
            if (models == null || models.Length == 0)
                return;
            _segmentationDataManager.HasSegmentation = true;
            _segmentationDataManager.IsCreatedAutomatically = true;
            _segmentationDataManager.IsModifiedManually = false;
            _segmentationDataManager.IsosurfaceThresholdUsedForAutomaticJawboneSegmentation = threshold;
        }

        // The solid display of the critical (bone) density in the main and the secondary views.
        public (bool Enabled, float Threshold, float Opacity, float Smoothing) SolidCriticalMode { get; private set; }

        public void SetSolidCriticalMode(bool enable, float threshold, float opacity, float smoothing) => SolidCriticalMode = (enable, threshold, opacity, smoothing);

        public Dictionary<ImplantPlanningView, (bool Enabled, float Threshold)> SolidCriticalModeOfViews { get; } = new();

        public void SetSolidCriticalModeForIpv(ImplantPlanningView ipv, bool enable, float threshold) => SolidCriticalModeOfViews[ipv] = (enable, threshold);

        // The secondary views' visualization follows the processor's modes; there is no renderer here.
        public void UpdateSecondaryViewVisualizationModes(ImplantPlanningView ipv) { }
    }
}
