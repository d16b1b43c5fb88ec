// Stand-in for the CAD host's DentalProcessors.AbutmentScrewChannelManualBottomProcessor: computes the bottom with a manually placed abutment screw channel; the computation is the host's geometry kernel.
namespace DentalProcessors
{
    public class AbutmentScrewChannelManualBottomProcessor : CrownBottomProcessor
    {
    }
}
