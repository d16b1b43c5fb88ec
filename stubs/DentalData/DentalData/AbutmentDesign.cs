// Stand-in for the CAD host's DentalData.AbutmentDesign, a named abutment shape design.
namespace DentalData;

public class AbutmentDesign
{
    public string DisplayName { get; set; }
}
