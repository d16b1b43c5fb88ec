// Stand-in for the CAD host's DentalProcessors.TiltProjectProcessor: whether the wizard still has to tilt and project the teeth's jaw.
using DentalData;

namespace DentalProcessors
{
    public class TiltProjectProcessor
    {
        // Required while a jaw of the teeth is marked as needing it.
        public static bool TiltProjectRequiredInWizward(List<Tooth> teeth) => teeth.Any(tooth => tooth.Jaw?.TiltProjectRequired == true);
    }
}
