// Stand-in for the CAD host's DentalBaseDotNet.FreeformPassiveDeformationMethod: the values of FreeformSettings.PassiveDeformationEnabled (an int).
namespace DentalBaseDotNet
{
    public static class FreeformPassiveDeformationMethod
    {
        // No passive deformation of the surroundings.
        public const int None = 0;
    }
}
