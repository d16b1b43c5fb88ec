// Stand-in for the CAD host's DentalBaseDotNet.StringHelper: named localized texts, looked up in the translation by their names.
using DentalConfig;

namespace DentalBaseDotNet
{
    public static class StringHelper
    {
        public static string SurgicalGuideProstheticsInBone => ConfigBase.Translation[nameof(SurgicalGuideProstheticsInBone)];

        public static string DoYouWantToAdaptSurgicalGuideProsthetics => ConfigBase.Translation[nameof(DoYouWantToAdaptSurgicalGuideProsthetics)];

        public static string IterativeWarpingProducedBetterResultTakeIt => ConfigBase.Translation[nameof(IterativeWarpingProducedBetterResultTakeIt)];
    }
}
