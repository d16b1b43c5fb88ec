// Stand-in for the CAD host's DentalProcessors.OrthoFreeformVirtualGingivaDesignForOrthoPlanProcessor: the virtual gingiva design of an ortho plan.
namespace DentalProcessors
{
    public class OrthoFreeformVirtualGingivaDesignForOrthoPlanProcessor : FreeformProcessor
    {
    }
}
