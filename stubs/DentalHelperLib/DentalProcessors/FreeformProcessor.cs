// Stand-in for the CAD host's DentalProcessors.FreeformProcessor: the freeform editing processor (its teeth only here).
using DentalHelperLib;

namespace DentalProcessors
{
    public class FreeformProcessor : IProcessor, IFreeformProcessor
    {
    }
}
