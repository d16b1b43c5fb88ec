// Stand-in for the CAD host's DentalProcessors.OrthoFreeformRestorativeInitialToothProcessor: the freeforming of the restorative tooth models before their adaptation.
namespace DentalProcessors
{
    public class OrthoFreeformRestorativeInitialToothProcessor : FreeformProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.Ortho.OrthoFreeformRestorativeToothProcessorControl";
    }
}
