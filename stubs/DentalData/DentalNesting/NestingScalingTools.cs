// Stand-in for the CAD host's DentalNesting.NestingScalingTools: texts of the scale factor display types.
namespace DentalNesting
{
    public static class NestingScalingTools
    {
        public static string GetDescription(NestingScaleFactorDisplayType displayType) => DentalConfig.ConfigBase.Translation[displayType.ToString()];
    }
}
