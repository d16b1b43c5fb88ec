// Stand-in for the CAD host's DentalBaseDotNet.ControlPointTypeEnum: the values of ViewerObject.IsControlPoint.
namespace DentalBaseDotNet
{
    public static class ControlPointTypeEnum
    {
        public const int NoControlPoint = 0;
    }
}
