// Stand-in for the CAD host's DentalProcessors.WaxupBottomProcessor: computes the waxup bottom; the computation is the host's geometry kernel.
namespace DentalProcessors
{
    public class WaxupBottomProcessor : CrownBottomProcessor
    {
    }
}
