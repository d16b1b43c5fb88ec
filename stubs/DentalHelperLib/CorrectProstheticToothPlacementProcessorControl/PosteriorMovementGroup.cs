// Stand-in for the CAD host's CorrectProstheticToothPlacementProcessorControl.PosteriorMovementGroup: the premolars and molars
// of one side that move together.
using DentalData;

namespace CorrectProstheticToothPlacementProcessorControl
{
    public class PosteriorMovementGroup
    {
        public PosteriorMovementGroup(object modelAnalysis, List<ToothPart> parts, bool leftOrRight, bool keepSide)
        {
            ModelAnalysis = modelAnalysis;
            Parts = parts;
            LeftOrRight = leftOrRight;
            KeepSide = keepSide;
        }

        public object ModelAnalysis { get; }
        public List<ToothPart> Parts { get; }
        public bool LeftOrRight { get; }
        public bool KeepSide { get; }

        // Whether the tooth is on the patient's left side.
        public static bool IsOnLeftSide(Tooth tooth) => tooth.ToothNumber / 10 is 2 or 3 or 6 or 7;
    }
}
