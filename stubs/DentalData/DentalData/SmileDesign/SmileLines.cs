// Stand-in for the CAD host's DentalData.SmileDesign.SmileLines.
namespace DentalData.SmileDesign;

public class SmileLines
{
}
