// Stand-in for the CAD host's DentalProcessors.OrthoFreeformRestorativeAlignmentToothProcessor: the freeforming of the ortho plan's restorative tooth models.
namespace DentalProcessors
{
    public class OrthoFreeformRestorativeAlignmentToothProcessor : FreeformProcessor
    {
    }
}
