// Stand-in for the CAD host's DentalHelperLib.Image2DManager, the helpers of the 2D images of a jaw.
using DentalBaseDotNet;
using DentalData;
using DentalProcessors;

namespace DentalHelperLib
{
    public static class Image2DManager
    {
        // The processor that cuts the image, on the teeth that hold it.
        public static Load2DImageProcessor GetLoad2DImageProcessor(Jaw jaw, Image2DPart image)
        {
            return new Load2DImageProcessor { Teeth = image.Teeth.ToList() };
        }

        // The host sets the image's display settings; nothing is drawn here.
        public static void SetImageAppearance(Image2DPart image)
        {
        }

        // The clicks along a spline's control points, each a ray along the viewing direction.
        public static List<PolygonSelectionClick> PolygonSelectionClickFromSpline(Scene scene, SplineCurveDrawingInterface spline)
        {
            var direction = spline.Viewer?.ViewAxisZ ?? Vec3.AxisZ;
            return spline.ControlPoints.Select(p => new PolygonSelectionClick { ClickRay = new Ray(p, direction) }).ToList();
        }
    }
}
