// Stand-in for the CAD host's DentalProcessors.FreeformProcessor (named by type only here).
namespace DentalProcessors
{
    public class FreeformProcessor : IFreeformProcessor
    {
    }
}
