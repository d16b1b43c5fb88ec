// Stand-in for the CAD host's DentalProcessors.CorrectPlacementProcessorNew (named by type only here).
namespace DentalProcessors
{
    public class CorrectPlacementProcessorNew
    {
    }
}
