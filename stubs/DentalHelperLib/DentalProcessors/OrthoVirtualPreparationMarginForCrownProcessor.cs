// Stand-in for the CAD host's DentalProcessors.OrthoVirtualPreparationMarginForCrownProcessor: the virtual preparation margin of an ortho restorative tooth, shown with the ortho virtual preparation margin control.
namespace DentalProcessors
{
    public class OrthoVirtualPreparationMarginForCrownProcessor : VirtualPreparationMarginForCrownProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.Ortho.OrthoVirtualPreparationMarginProcessorControl";
    }
}
