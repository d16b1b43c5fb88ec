using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;

namespace DentalProcessors.ViewModels
{
    public partial class AbutmentMarkerProcessorViewModel
    {
        /// <summary>
        /// Applies the visibilities after matching to every tooth of the step.
        /// </summary>
        private void SetFinalVisibilities()
        {
            if (m_processor.MainModel is not { } mainModel)
                return;

            foreach (MarkerMatchingForToothModel markerMatchingModel in mainModel.MarkerMatchingModelsForTeeth)
                SetFinalVisibilitiesForTooth(markerMatchingModel);
        }
    }
}
