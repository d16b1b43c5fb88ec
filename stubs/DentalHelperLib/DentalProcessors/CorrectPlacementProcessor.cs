// Stand-in for the CAD host's DentalProcessors.CorrectPlacementProcessor (named by type only here).
namespace DentalProcessors
{
    public class CorrectPlacementProcessor
    {
    }
}
