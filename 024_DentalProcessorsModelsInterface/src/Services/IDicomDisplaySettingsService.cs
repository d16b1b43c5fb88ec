/*
 * Declares getting or creating a DICOM display settings model per jaw. It also declares applying,
 * resetting or restoring that model's scan clipping bounds, optionally along a user-defined axis.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface IDicomDisplaySettingsService
{
    IDicomDisplaySettingsModel GetOrCreateDicomDisplaySettingsModel(IJaw jaw);

    void ApplyDicomScanClipping(ABox3 bounds, IDicomDisplaySettingsModel model);

    void ResetDicomScanClippingBounds(IDicomDisplaySettingsModel model);

    void RestoreDicomScanClippingBounds(IDicomDisplaySettingsModel model, ABox3 bounds, bool useUserDefinedAxis);
}
