// Stand-in for the CAD host's DentalProcessors.ProstheticModelAnalysisProcessor: the model analysis of a denture case (its
// spline projection and setup-line construction are the host's geometry kernel).
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ProstheticModelAnalysisProcessor : IProcessor
    {
        // The texture channel in which the host shows the analysed areas on the jaws.
        public static int TextureID { get; set; }

        // The host cuts the jaw with the plane and draws the cut lines (within the box, when one is given) into the list;
        // it holds no cut here, so the list stays as it is.
        public static void CreateOrUpdatePlaneObjectIntersections(ref List<ViewerObject> lines, CPlane plane, ToothPart jaw, System.Drawing.Color color, double thickness, double opacity, OBox3 box = null)
        {
        }

        // The host fits the molar points to the ridge line and the median plane and draws its helper lines; the points
        // stay as given here.
        public static void UpdateMolarPoints(List<ViewerObject> helperLines, ref Vec3 left, ref Vec3 right, ToothPart jaw, SplineCurveDrawingInterface alveolarRidgeLine, Vec3 medianPlaneNormal, Vec3 medianPlanePoint, CPlane occlusalPlane)
        {
        }

        // The host fits the stop lines behind the molar points; the points stay as given here.
        public static void UpdateStopLines(List<ViewerObject> helperLines, ref Vec3 left, ref Vec3 right, ToothPart jaw, SplineCurveDrawingInterface alveolarRidgeLine, Vec3 medianPlaneNormal, Vec3 medianPlanePoint, CPlane occlusalPlane, Vec3 molarPointLeft, Vec3 molarPointRight)
        {
        }

        // Whether the point lies inside the closed curve (the host's test on the jaw surface): no curve is tested here.
        public bool IsPointInsideOfClosedLinie(SplineCurveDrawingInterface curve, Vec3 point) => false;

        // The control point of the spline farthest out along the plane's normal.
        public static Vec3 FindTuberculumAlveolareMandibulaeOutmostPoint(SplineCurveDrawingInterface spline, CPlane plane)
        {
            return spline.ControlPoints.OrderByDescending(p => plane.SignedDistance(p)).First();
        }

        // The host projects the spline's render points onto the mesh along the direction; nothing is projected here.
        public static void SetDirectionalProjectionToMeshSplineEvaluator(SplineCurveDrawingInterface spline, ToothPart mesh, Vec3 direction)
        {
        }

        // The host constructs the setup lines and correction planes; the outputs are left as given here.
        public static void FindFinalSetupLines(CPlane occlusalPlane, CPlane rapheMedianPlaneLowerJaw, CPlane rapheMedianPlaneUpperJaw,
            CPlane basicStaticLowerLeft, CPlane basicStaticLowerRight, CPlane basicStaticUpperLeft, CPlane basicStaticUpperRight,
            CPlane outerCorrectionLowerLeft, CPlane outerCorrectionLowerRight, CPlane outerCorrectionUpperLeft, CPlane outerCorrectionUpperRight,
            CPlane innerCorrectionLowerLeft, CPlane innerCorrectionLowerRight, CPlane innerCorrectionUpperLeft, CPlane innerCorrectionUpperRight,
            ToothPart lowerJaw, ToothPart upperJaw,
            ref CPlane finalSetupLineLowerLeft, ref CPlane finalSetupLineLowerRight, ref CPlane finalSetupLineUpperLeft, ref CPlane finalSetupLineUpperRight,
            ref CPlane commonOuterCorrectionLowerLeft, ref CPlane commonOuterCorrectionLowerRight, ref CPlane commonOuterCorrectionUpperLeft, ref CPlane commonOuterCorrectionUpperRight,
            ref CPlane commonInnerCorrectionLowerLeft, ref CPlane commonInnerCorrectionLowerRight, ref CPlane commonInnerCorrectionUpperLeft, ref CPlane commonInnerCorrectionUpperRight)
        {
        }
    }
}
