// Stand-in for the CAD host's DentalData.Services.IRegistration3DSettingsFactoryService.
using DentalBaseDotNet;

namespace DentalData.Services;

public interface IRegistration3DSettingsFactoryService
{
    Registration3DSettings CreateRegistration3DSettings(Registration3DSettingsConfig config);
}
