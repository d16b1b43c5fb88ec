// Stand-in for the CAD host's DentalProcessors.ProstheticModelAnalysisProcessor: the model analysis of a denture case (its
// spline projection and setup-line construction are the host's geometry kernel).
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;

namespace DentalProcessors
{
    public class ProstheticModelAnalysisProcessor : IProcessor
    {
        public enum ModelAnalyseType
        {
            Undefined,
            HardPalate,
            OrthognathicModels,
            SagittalMidlinesFromTheMiddle,
        }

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
