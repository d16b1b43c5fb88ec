// Stand-in for the CAD host's DentalData.IJawModelingService (jaw modelling).
namespace DentalData;

public interface IJawModelingService
{
}
