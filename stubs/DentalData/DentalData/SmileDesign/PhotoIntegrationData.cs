// Stand-in for the CAD host's DentalData.SmileDesign.PhotoIntegrationData.
namespace DentalData.SmileDesign;

public class PhotoIntegrationData
{
}
