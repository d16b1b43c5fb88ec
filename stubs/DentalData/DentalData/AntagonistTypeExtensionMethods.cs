// Stand-in for the CAD host's DentalData.AntagonistTypeExtensionMethods, the questions about an antagonist type.
namespace DentalData
{
    public static class AntagonistTypeExtensionMethods
    {
        // Whether the antagonist is one the articulator made (a virtual articulator antagonist); none of the stand-in's types is.
        public static bool IsArticulatorType(AntagonistType type) => false;
    }
}
