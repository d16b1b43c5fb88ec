// Stand-in for the CAD host's DentalBaseDotNet.Conversions: unit conversions.
namespace DentalBaseDotNet
{
    public static class Conversions
    {
        public static double DegToRad(double deg) => deg * Math.PI / 180;
    }
}
