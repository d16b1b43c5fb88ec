// Stand-in for the CAD host's DentalProcessors.OrthoRestorativesCorrectPlacementProcessor: the placement of the restorative tooth models of an ortho plan.
namespace DentalProcessors
{
    public class OrthoRestorativesCorrectPlacementProcessor : OrthoRestorativesCorrectInitialToothPlacementProcessor
    {
    }
}
