// Stand-in for the CAD host's DentalProcessors.WaxupBottomMarginProcessor: the preparation margin processor for the margin of a waxup's bottom, shown with the preparation margin control.
namespace DentalProcessors
{
    public class WaxupBottomMarginProcessor : PreparationMarginProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.PreparationMarginProcessorControl";
    }
}
