/*
 * Copies a prosthetic plane registration device model and returns the copy.
 */
namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice;

public interface IDefineOcclusalPlaneToolCopyService
{
    ProstheticPlaneRegistrationDeviceModel CopyModel(ProstheticPlaneRegistrationDeviceModel model);
}
