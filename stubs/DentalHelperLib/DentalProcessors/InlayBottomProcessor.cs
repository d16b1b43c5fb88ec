// Stand-in for the CAD host's DentalProcessors.InlayBottomProcessor: computes the inlay bottom; the computation is the host's geometry kernel.
namespace DentalProcessors
{
    public class InlayBottomProcessor : CrownBottomProcessor
    {
    }
}
