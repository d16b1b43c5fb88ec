// Stand-in for the CAD host's DentalProcessors.ExtractSurgicalGuideBottomProcessor: marks the bottom of a surgical guide on the dual scan mesh.
using DentalData;

namespace DentalProcessors
{
    public class ExtractSurgicalGuideBottomProcessor : ExtractViewerObjectFromOtherViewerObjectProcessor
    {
        public int? MarkingTextureId { get; private set; }

        public ToothPart GetDualScanMesh()
        {
            return GetJaw()?.Teeth.SelectMany(t => t.Parts).FirstOrDefault(p => p.PartType == ToothPartType.ExtractSurgicalGuideBottomDualScanMesh);
        }

        public void SetupRegistrationObjectForNextMarkingSession(int textureId)
        {
            MarkingTextureId = textureId;
        }

        public void UpdateFeatureLabelingAndStoreDeformationWeightsOfRegistrationObject()
        {
        }
    }
}
