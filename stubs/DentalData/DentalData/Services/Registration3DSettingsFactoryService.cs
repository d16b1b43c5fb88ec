// Stand-in for the CAD host's DentalData.Services.Registration3DSettingsFactoryService: best-fit settings from the configured values.
using DentalBaseDotNet;

namespace DentalData.Services;

public class Registration3DSettingsFactoryService : IRegistration3DSettingsFactoryService
{
    public Registration3DSettings CreateRegistration3DSettings(Registration3DSettingsConfig config)
        => new Registration3DSettings(null, config.NIterations, config.StopError, OBox3.EmptyBox, 0, Vec3.Zero, false,
            0, 0, 0, null, null, null, null, config.MaxDistance, config.OverlapFactor);
}
