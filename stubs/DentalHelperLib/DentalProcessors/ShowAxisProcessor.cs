// Stand-in for the CAD host's DentalProcessors.ShowAxisProcessor: shows the axes and tooth numbers of the teeth in the viewer; nothing is drawn here.
using DentalData;

namespace DentalProcessors
{
    public class ShowAxisProcessor
    {
        public static void HideToothNumbers(Jaw jaw)
        {
        }

        public static void ShowToothNumbersInSameJaw(Scene scene, Jaw jaw, Tooth tooth)
        {
        }
    }
}
