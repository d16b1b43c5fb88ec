// Stand-in for the CAD host's DentalHelperLib.RegistrationModes: the stages of a smile design image registration.
namespace DentalHelperLib
{
    [Flags]
    public enum RegistrationModes
    {
        Off = 0,
        Points = 1,
        ViewAligned = 2,
        Adjust = 4,
        Clip = 8,
        Display = 16,
        Retracted = 32,
        SmileImage = 64
    }
}
