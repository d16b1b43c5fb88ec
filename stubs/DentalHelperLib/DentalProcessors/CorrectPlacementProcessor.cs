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
    }
}
