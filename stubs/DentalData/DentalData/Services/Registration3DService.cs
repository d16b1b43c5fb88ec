// Stand-in for the CAD host's DentalData.Services.Registration3DService: hands the best fit to the (absent) geometry kernel.
using DentalBaseDotNet;

namespace DentalData.Services;

public class Registration3DService : IRegistration3DService
{
    public double BestFitRegistration(ToothPart target, ToothPart moving, ref Matrix4 matrix, Registration3DSettings settings, AsyncOperationWatchDog watchDog)
        => Registration3D.BestFitRegistration(target, moving, ref matrix, settings, watchDog);
}
