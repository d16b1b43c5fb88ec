// Stand-in for the CAD host's DentalProcessors.ScrewHoleDesignProcessor: the step that designs the screw holes.
using DentalHelperLib;

namespace DentalProcessors
{
    public class ScrewHoleDesignProcessor : IProcessor
    {
        // The screw hole construction parameter's values.
        public enum ScrewHoleEnum
        {
            None,
            Screw,
        }
    }
}
