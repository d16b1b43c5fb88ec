// Stand-in for the CAD host's DentalHelperLib.IHelpOnTheFlyControl: the on-the-fly options a placement control hands to the chain mode.
namespace DentalHelperLib
{
    public class IHelpOnTheFlyControl
    {
        [Flags]
        public enum onTheFlyFunctionalities
        {
            OnTheFlyScaling_EntireRange = 1 << 0,
            OnTheFlyFeatureMorphing_EntireRange = 1 << 1,
            OnTheFlyPlasticMorphing_toothPenetration = 1 << 2,
            OnTheFlyFeatureMorphing_MinThickness = 1 << 3,
            OnTheFlyFeatureMorphing_AntagonistUpperJaw = 1 << 4,
            OnTheFlyFeatureMorphing_AntagonistLowerJaw = 1 << 5,
        }

        public onTheFlyFunctionalities activeOnTheFlyFunctionalities;

        public bool useForeignAngatonistSurfaceForCutting;

        public bool hardClashReductionUpperTeeth;

        public bool hardClashReductionLowerTeeth;
    }
}
