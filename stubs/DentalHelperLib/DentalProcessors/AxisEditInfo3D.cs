// Stand-in for the CAD host's DentalProcessors.AxisEditInfo3D, an axis with arrows the user angles (drawing and dragging are the host's viewer).
using System.Drawing;
using DentalBaseDotNet;
using DentalData;

namespace DentalProcessors
{
    public class AxisEditInfo3D : AxisInfo3D
    {
        // The editable axis along the part's occlusal direction, starting at the point.
        public static new AxisEditInfo3D CreateOcclusalAxisInfo3D(Tooth tooth, ToothPart part, Vec3 startPoint, double threshold, Color color)
        {
            return new AxisEditInfo3D { StartPoint = startPoint, AxisScaled = part.AxisOcclusal, Color = color };
        }

        public bool ShowSecondaryArrows { get; set; }

        public Color BallColor { get; set; }

        public int AngleDisplayDigits { get; set; }

        public bool AlwaysSnapsToInteger { get; set; }

        public double MinAngleInRad { get; set; }

        public double MaxAngleInRad { get; set; }

        public Vec3 InitialPlaneNormal { get; set; }
    }
}
