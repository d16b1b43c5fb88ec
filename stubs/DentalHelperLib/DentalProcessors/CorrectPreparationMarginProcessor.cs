// Stand-in for the CAD host's DentalProcessors.CorrectPreparationMarginProcessor: the preparation margin processor for correcting an existing preparation margin, shown with the preparation margin control.
namespace DentalProcessors
{
    public class CorrectPreparationMarginProcessor : PreparationMarginProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.PreparationMarginProcessorControl";
    }
}
