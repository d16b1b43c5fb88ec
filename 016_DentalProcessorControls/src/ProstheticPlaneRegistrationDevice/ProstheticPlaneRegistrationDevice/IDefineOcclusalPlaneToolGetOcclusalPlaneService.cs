/*
 * Derives the occlusal plane of a registration device model as a CPlane, with the passed device
 * service as a second input.
 */
using DentalBaseDotNet;
using DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice;

public interface IDefineOcclusalPlaneToolGetOcclusalPlaneService
{
    CPlane GetOcclusalPlaneAsCPlane(ProstheticPlaneRegistrationDeviceModel model, IProstheticPlaneRegistrationDeviceService service);
}
