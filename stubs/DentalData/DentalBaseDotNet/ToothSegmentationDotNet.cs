// Stand-in for the CAD host's segmentation kernel (DentalBaseDotNet.ToothSegmentationDotNet): absent here, so it marks nothing and answers NOT_INITIALIZED.
using DentalData;

namespace DentalBaseDotNet
{
    public static class ToothSegmentationDotNet
    {
        public static RetVal MarkCervicalBorderFromGingiva(ToothPart toothPart, ToothPart gingiva, Vec3 axisOcclusal, Vec3 axisMesial) => RetVal.NOT_INITIALIZED;
    }
}
