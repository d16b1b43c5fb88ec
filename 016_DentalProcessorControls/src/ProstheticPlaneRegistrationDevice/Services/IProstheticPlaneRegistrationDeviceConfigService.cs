/*
 * Resolves per-jaw paths for the device model folder and file, meshes named with an extension, and
 * render effects named without one.
 */
using DentalData;

namespace DentalProcessorControls.ProstheticPlaneRegistrationDevice.Services;

public interface IProstheticPlaneRegistrationDeviceConfigService
{
    string GetProstheticPlaneRegistrationDeviceModelFolderPath(IJaw jaw);

    string GetProstheticPlaneRegistrationDeviceModelFilePath(IJaw jaw);

    string GetMeshFilePath(IJaw jaw, string fileNameWithExtension);

    string GetRenderEffectFilePath(IJaw jaw, string fileNameWithoutExtension);
}
