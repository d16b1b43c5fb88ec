// Stand-in for the CAD host's DentalProcessors.FreeformGingivaSegmentedProcessor: the freeforming of the gingiva generated around
// segmented teeth (the smile design's gingiva); the freeform control edits it.
namespace DentalProcessors
{
    public class FreeformGingivaSegmentedProcessor : FreeformProcessor
    {
        public override string ControlTypeName => "DentalProcessorControls.FreeformProcessorControl";
    }
}
