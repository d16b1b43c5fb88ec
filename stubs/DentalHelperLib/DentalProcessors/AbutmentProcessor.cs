// Stand-in for the CAD host's DentalProcessors.AbutmentProcessor, the abutment design step (its control is
// DentalProcessorControls.AbutmentProcessorControl); the library model is fitted by the host's geometry kernel.
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class AbutmentProcessor : IProcessor
    {
        public bool FinalizeActionShouldAlsoAdaptLibraryModelToBorder { get; set; }

        // The log the abutment kernel writes unsolvable cases to.
        public object GlobalErrorLogObject { get; set; }

        public void UpdateLibraryModel(Tooth tooth, AsyncOperationWatchDog watchDog)
        {
        }
    }
}
