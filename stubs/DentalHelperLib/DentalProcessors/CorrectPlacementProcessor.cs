// Stand-in for the CAD host's DentalProcessors.CorrectPlacementProcessor (named by type only here).
using DentalData;

namespace DentalProcessors
{
    public class CorrectPlacementProcessor
    {
        // Aligning a tooth model to the jaw scan and updating its axes is geometry work; nothing is computed here.
        public static void MakeToothModelTransformationMatrixToTheJawScanTransformationMatrix_And_UpdateAxisForTooth(Tooth tooth, ToothPart part)
        {
        }

        public static void UpdateAxisForTooth(Tooth tooth, ToothPart part)
        {
        }

        // Whether the parts' tooth axes stay within the allowed angles (measuring them is geometry work: none is exceeded here).
        public static bool CheckToothAngleLimits(List<ToothPart> parts, bool showMessage) => true;

        // Whether a preform intrudes into the teeth (geometry work: none is found here).
        public static bool FindBadPreformIntrusions(List<Tooth> teeth, bool showMessage) => false;
        // Shows or clears how far a preform intrudes; nothing is drawn here.
        public static void SetPreformIntrusionVisualization(Tooth tooth, ToothPart part, bool show, bool redraw)
        {
        }
    }
}
