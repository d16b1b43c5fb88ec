// Stand-in for the CAD host's DentalProcessors.AbutmentDesignLimitValidator: checks the design limits of the selected
// parts and shows what it finds; the measurements are the host's geometry kernel, so nothing is found here.
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public static class AbutmentDesignLimitValidator
    {
        public static List<AbutmentDesignLimitValidatorResult> ValidateAbutmentDesignLimitsAndShowErrorsDirectly(List<Tooth> teeth, SelectToothPartFunctor selectPart, string title)
        {
            return new List<AbutmentDesignLimitValidatorResult>();
        }

        // The form that selects the parts to check by a filter on the parts.
        public static List<AbutmentDesignLimitValidatorResult> ValidateAbutmentDesignLimitsAndShowErrorsDirectly(List<Tooth> teeth, Func<ToothPart, bool> selectPart, string title)
        {
            return new List<AbutmentDesignLimitValidatorResult>();
        }
    }
}
