// Stand-in for the CAD host's DentalData.OrthoGapMode: how a tooth gap is treated (members are added as callers come into the build).
namespace DentalData;

public enum OrthoGapMode
{
    None,
    OpenGap,
}
