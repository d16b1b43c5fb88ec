// Stand-in for the CAD host's DentalProcessors.AxisInfo3D, an axis drawn from a point of a tooth part (drawing is the host's viewer).
using System.Drawing;
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class AxisInfo3D
    {
        // The axis along the part's occlusal direction, starting at the point.
        public static AxisInfo3D CreateOcclusalAxisInfo3D(Tooth tooth, ToothPart part, Vec3 startPoint, double threshold, Color color)
        {
            return new AxisInfo3D { StartPoint = startPoint, AxisScaled = part.AxisOcclusal, Color = color };
        }

        public Vec3 StartPoint { get; set; }

        public Vec3 AxisScaled { get; set; }

        public Color Color { get; set; }
    }
}
