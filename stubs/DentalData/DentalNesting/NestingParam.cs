// Stand-in for the CAD host's DentalNesting.NestingParam: names of the nesting parameters (members are added as callers come into the build).
namespace DentalNesting
{
    public enum NestingParam
    {
        DisconnectAfterMillingPercentageGlobal,
        DisconnectAfterMillingType,
        MaterialBlockDisconnectAfterMillingPercentageBlock,
        MaterialBlockDisconnectAfterMillingType,
        MinimumToothDistance,
        AllowedDistance,
        MaterialBlockOpacity,
        SupportDiameter,
        SupportDiameterToTopOrBottom,
        SupportDiameterStabilizerToBlank,
    }
}
