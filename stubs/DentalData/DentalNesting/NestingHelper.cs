// Stand-in for the CAD host's DentalNesting.NestingHelper: the scaling tool tip of a blank.
namespace DentalNesting
{
    public static class NestingHelper
    {
        public static string GenerateScalingInfoToolTip(MaterialBlock materialBlock) => Nesting.ConvertScaleFactorForDisplayString(materialBlock);
    }
}
