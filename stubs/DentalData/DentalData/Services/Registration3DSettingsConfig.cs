// Stand-in for the CAD host's DentalData.Services.Registration3DSettingsConfig: the configured best-fit parameters.
namespace DentalData.Services;

public record Registration3DSettingsConfig(int NIterations, double StopError, double MaxDistance, double OverlapFactor);
