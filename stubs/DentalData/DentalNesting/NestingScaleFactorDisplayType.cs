// Stand-in for the CAD host's DentalNesting.NestingScaleFactorDisplayType: how a blank's shrinkage scale factor is shown.
namespace DentalNesting
{
    public enum NestingScaleFactorDisplayType
    {
        Undefined,
        FactorWithBaseResolution,
    }
}
