// Stand-in for the CAD host's DentalBaseDotNet.PointControlType: the ways a control point may be dragged, combined with '|' into ViewerObject.IsControlPoint.
namespace DentalBaseDotNet
{
    public static class PointControlType
    {
        public const int OnlyX = 1 << 0;
        public const int OnlyY = 1 << 1;
        public const int OnlyZ = 1 << 2;
        public const int RotationAllDirections = 1 << 3;
    }
}
