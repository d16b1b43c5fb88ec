// Stand-in for the CAD host's DentalProcessors.FaceModelProcessor: the processor that freeforms the face model (the kernel is the host's).
namespace DentalProcessors
{
    public class FaceModelProcessor : FreeformProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.FaceModelProcessorControl";
    }
}
