// Stand-in for the CAD host's DentalProcessors.ExtractSurgicalGuideBottomProcessor: marks the bottom of a surgical guide on the dual scan mesh.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ExtractSurgicalGuideBottomProcessor : IProcessor
    {
        public const int MarkFeatureLabel = 1;

        private int _savedSteps;
        private int _currentStep;

        public int? MarkingTextureId { get; private set; }

        public bool Finalized { get; private set; }

        public int CurrentStep => _currentStep;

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

        public void FinalizeAction()
        {
            Finalized = true;
        }

        public void SaveStep()
        {
            _savedSteps = ++_currentStep;
        }

        public void UndoStep()
        {
            if (_currentStep > 0)
                _currentStep--;
        }

        public void RedoStep()
        {
            if (_currentStep < _savedSteps)
                _currentStep++;
        }
    }
}
