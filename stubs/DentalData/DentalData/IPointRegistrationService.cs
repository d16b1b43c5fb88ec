// Stand-in for the CAD host's DentalData.IPointRegistrationService.
namespace DentalData;

public interface IPointRegistrationService
{
}
