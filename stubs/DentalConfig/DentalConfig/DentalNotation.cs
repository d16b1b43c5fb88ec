// Stand-in for the CAD host's tooth numbering schemes (DentalConfig.DentalNotation).
namespace DentalConfig
{
    public enum DentalNotation
    {
        FDI,
        Universal
    }
}
