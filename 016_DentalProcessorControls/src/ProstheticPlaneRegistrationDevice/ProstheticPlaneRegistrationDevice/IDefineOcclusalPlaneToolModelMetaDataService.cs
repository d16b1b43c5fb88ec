/*
 * Loads a registration device model from metadata on a given tooth part, and saves one to it.
 */
using DentalData;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.ProstheticPlaneRegistrationDevice;

public interface IDefineOcclusalPlaneToolModelMetaDataService
{
    ProstheticPlaneRegistrationDeviceModel LoadFromMetaData(ToothPart toothPartForStorage);

    void SaveToMetaData(ProstheticPlaneRegistrationDeviceModel model, ToothPart toothPartForStorage);
}
