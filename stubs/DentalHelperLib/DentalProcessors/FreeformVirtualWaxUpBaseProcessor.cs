// Stand-in for the CAD host's DentalProcessors.FreeformVirtualWaxUpBaseProcessor: freeforms the virtual wax-up base (the
// kernel is the host's); parts record that it was used on them.
using DentalHelperLib;

namespace DentalProcessors
{
    public class FreeformVirtualWaxUpBaseProcessor : IProcessor
    {
    }
}
