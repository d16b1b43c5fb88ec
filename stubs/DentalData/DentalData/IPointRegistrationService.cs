// Stand-in for the CAD host's DentalData.IPointRegistrationService.
using DentalBaseDotNet;

namespace DentalData;

public interface IPointRegistrationService
{
    RegistrationResult RegisterVectorsAndPoints(List<CorrespondingCoordinate> vectors, List<CorrespondingCoordinate> points);
}
