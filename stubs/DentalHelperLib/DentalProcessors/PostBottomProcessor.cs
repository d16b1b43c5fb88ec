// Stand-in for the CAD host's DentalProcessors.PostBottomProcessor: computes the post bottom; the computation is the host's geometry kernel.
namespace DentalProcessors
{
    public class PostBottomProcessor : CrownBottomProcessor
    {
    }
}
