// Stand-in for the CAD host's licence service: there is no licence here, so every module is refused.
using DentalProcessors.Models.Interface.Services;

namespace DentalHelperLib;

public class CheckLicenseService : ICheckLicenseService
{
    public bool IsModuleActive(LicensableFeature module) => false;

    public int ModuleIdForModule(LicensableFeature module) => (int)module;
}
