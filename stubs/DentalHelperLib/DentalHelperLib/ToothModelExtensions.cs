// Stand-in for the CAD host's tooth extension DentalHelperLib.ToothModelExtensions.ExistsAndIsModelOrRestoration.
using DentalData;

namespace DentalHelperLib
{
    public static class ToothModelExtensions
    {
        // Whether the tooth exists (is not missing) and belongs to a model.
        public static bool ExistsAndIsModelOrRestoration(this Tooth tooth, Processor.Model model)
            => model != null && tooth.ReconstructionType != ReconstructionType.Missing;
    }
}
