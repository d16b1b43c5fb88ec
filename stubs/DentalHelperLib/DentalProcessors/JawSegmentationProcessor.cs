// Stand-in for the CAD host's DentalProcessors.JawSegmentationProcessor, which segments a jaw scan into teeth.
using DentalHelperLib;

namespace DentalProcessors
{
    public class JawSegmentationProcessor : IProcessor
    {
        public bool m_ToothNumberReversed;

        // 0 draw border, 1 erase border, 2 join regions, 3 add cusp tip, 4 remove cusp tip.
        public int RadioButtonAction { get; private set; }

        public void SetRadioButtonAction(int action)
        {
            RadioButtonAction = action;
        }

        // The segmentation engine renumbers its regions from the jaw's teeth; the stand-in has no regions.
        public void UpdateToothNumbers(bool updateView)
        {
        }
    }
}
