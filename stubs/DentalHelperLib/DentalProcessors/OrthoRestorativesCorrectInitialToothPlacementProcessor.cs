// Stand-in for the CAD host's DentalProcessors.OrthoRestorativesCorrectInitialToothPlacementProcessor: the placement of the restorative tooth models before an ortho plan.
namespace DentalProcessors
{
    public class OrthoRestorativesCorrectInitialToothPlacementProcessor : CorrectPlacementProcessorNew
    {
    }
}
