// Stand-in for the CAD host's DentalProcessors.CorrectProstheticToothPlacementProcessor: placement of denture teeth.
using DentalData;

namespace DentalProcessors
{
    public class CorrectProstheticToothPlacementProcessor
    {
        // Whether the posterior teeth of the jaw are moved in groups (a host setting of the denture case; none is set here).
        public static bool MovePosteriorsInGroups(Jaw jaw) => false;
    }
}
