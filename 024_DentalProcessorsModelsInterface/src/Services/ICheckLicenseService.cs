/*
 * Declares license checks for a LicensableFeature: whether it is active and which integer module
 * id it maps to.
 */
namespace DentalProcessors.Models.Interface.Services;

public interface ICheckLicenseService
{
    bool IsModuleActive(LicensableFeature module);

    int ModuleIdForModule(LicensableFeature module);
}
