// Stand-in for the CAD host's DentalConfig.DentalNotation, the tooth numbering scheme shown to the user.
namespace DentalConfig
{
    public enum DentalNotation
    {
        FDI,
        Universal,
        Palmer
    }
}
