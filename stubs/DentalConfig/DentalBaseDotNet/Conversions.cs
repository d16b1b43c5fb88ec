// Stand-in for the CAD host's DentalBaseDotNet.Conversions.
namespace DentalBaseDotNet;

public static class Conversions
{
    public static double DegToRad(double degrees) => degrees * Math.PI / 180;

    public static double RadToDeg(double radians) => radians * 180 / Math.PI;
}
