// Stand-in for the CAD host's DentalProcessors.DicomSinusSegmentationProcessor: segments the sinus cavity of a DICOM scan
// from a seed point. The voxel work belongs to the geometry kernel, which is not here: the stand-in keeps the parameters
// and settings it is given and creates no segmentation.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class DicomSinusSegmentationProcessor : DicomSegmentationProcessorBase
    {
        public class SegmentationParameters
        {
            public int m_MorphErosion;
            public int m_MorphDilatation;
            public OBox3 m_Box;
            public int m_LThreshold;
            public int m_UThreshold;
            public Vec3 seedPoint;
            public Vec3 clickPointSecondViewAxial;
            public bool writeDebugFiles;
        }

        public SegmentationParameters Parameters { get; } = new SegmentationParameters();

        public ImplantPlanningCollisionDetection CollisionDetection { get; } = new ImplantPlanningCollisionDetection();

        public ToothPartTypeCollection CollisionDetectionToothParts { get; set; } = new ToothPartTypeCollection();

        // No geometry kernel here: no temporary segmentation is ever made.
        public bool HasTemporarySegmentation() => false;

        // A sinus mesh exists once the jaw holds a sinus part.
        public bool HasValidSegmentationMesh() => GetJaw()?.AllPartsOfTypes(ToothPartType.Sinus).Count > 0;

        public void CreateSegmentation()
        {
        }

        public (bool Enabled, float Threshold, float Value, float Width) SolidCriticalMode { get; private set; }

        public void SetSolidCriticalMode(bool enable, float threshold, float value, float width) => SolidCriticalMode = (enable, threshold, value, width);

        public Dictionary<ImplantPlanningView, (bool Enabled, float Threshold)> SolidCriticalModeOfViews { get; } = new();

        public void SetSolidCriticalModeForIpv(ImplantPlanningView ipv, bool enable, float threshold) => SolidCriticalModeOfViews[ipv] = (enable, threshold);

        // The secondary views' visualization follows the processor's modes; there is no renderer here.
        public void UpdateSecondaryViewVisualizationModes(ImplantPlanningView ipv) { }

        public void ShutDownImplantProcessor()
        {
        }
    }
}
