// Stand-in for the CAD host's DentalProcessors.AnticipateMilling: the values of the AnticipateMilling construction parameter.
namespace DentalProcessors
{
    public enum AnticipateMilling
    {
        Off = 0,
        On = 1,
        UnderAutoAdaptedRadiusOptimization = 2
    }
}
