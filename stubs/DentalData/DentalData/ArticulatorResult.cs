// Stand-in for the CAD host's DentalData.ArticulatorResult.
namespace DentalData;

public class ArticulatorResult
{
}
