// Stand-in for the CAD host's DentalProcessors.VirtualPreparationMarginForCrownProcessor: the preparation margin on a virtually prepared tooth for a crown, shown with the virtual preparation margin control.
namespace DentalProcessors
{
    public class VirtualPreparationMarginForCrownProcessor : PreparationMarginProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.VirtualPreparationMarginProcessorControl";
    }
}
