// Stand-in for the CAD host's DentalProcessors.DefinePlaneInSpaceInformation: how a plane was placed with the plane tool.
using DentalBaseDotNet;

namespace DentalProcessors
{
    public class DefinePlaneInSpaceInformation
    {
        public Vec3 Normal { get; set; } = Vec3.NaN;
        public Vec3 CenterPoint { get; set; } = Vec3.NaN;

        public string ToNativeString() => Normal + ";" + CenterPoint;
    }
}
