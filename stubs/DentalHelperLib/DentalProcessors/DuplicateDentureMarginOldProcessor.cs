// Stand-in for the CAD host's DentalProcessors.DuplicateDentureMarginOldProcessor: the preparation margin processor for the margin of a duplicate denture (older form), shown with the preparation margin control.
namespace DentalProcessors
{
    public class DuplicateDentureMarginOldProcessor : PreparationMarginProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.PreparationMarginProcessorControl";
    }
}
