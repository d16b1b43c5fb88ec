// Stand-in for the CAD host's DentalData.AbutmentDesignToDescriptionConverter: the text shown for a design.
namespace DentalData;

public static class AbutmentDesignToDescriptionConverter
{
    public static string Convert(AbutmentDesign abutmentDesign) => abutmentDesign?.DisplayName;
}
