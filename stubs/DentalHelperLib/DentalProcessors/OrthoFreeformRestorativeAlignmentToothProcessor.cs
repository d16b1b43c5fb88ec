// Stand-in for the CAD host's DentalProcessors.OrthoFreeformRestorativeAlignmentToothProcessor: the freeforming of the ortho plan's restorative tooth models
// (a kind of the initial restorative freeforming: the ortho restorative control takes both).
namespace DentalProcessors
{
    public class OrthoFreeformRestorativeAlignmentToothProcessor : OrthoFreeformRestorativeInitialToothProcessor
    {
    }
}
