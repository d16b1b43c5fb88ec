// Stand-in for the CAD host's DentalProcessors.ReviewScanDataProcessor: offers the scan review tools and opens one as a
// processor with its control.
using DentalHelperLib;

namespace DentalProcessors
{
    public class ReviewScanDataProcessor : IProcessor
    {
        public void PrepareAction() { }

        public void UndoAction() { }

        public void FinalizeAction() { }

        // Creates the processor of the tool for the applicable teeth, and its control.
        public IProcessorControl CreateProcessorAndControl(DentalProcessorInfo info)
            => new ProcessorFactory(System.Windows.Application.Current?.MainWindow).CreateControlAndProcessor(out _, info.Type, ApplicableTeeth);
    }
}
