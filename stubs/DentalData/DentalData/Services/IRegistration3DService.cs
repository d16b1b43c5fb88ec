// Stand-in for the CAD host's DentalData.Services.IRegistration3DService.
using DentalBaseDotNet;

namespace DentalData.Services;

public interface IRegistration3DService
{
    double BestFitRegistration(ToothPart target, ToothPart moving, ref Matrix4 matrix, Registration3DSettings settings, AsyncOperationWatchDog watchDog);
}
