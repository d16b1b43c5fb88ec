// Stand-in for the CAD host's CorrectProstheticToothPlacementProcessorControl.PosteriorMovementGroup: the premolars and molars
// of one side that move together.
using DentalData;

namespace CorrectProstheticToothPlacementProcessorControl
{
    public class PosteriorMovementGroup
    {
    }
}
