/*
 * Holds shared display settings for prosthetic model analysis, covering sphere markers, planes,
 * intersection lines, correction-area lines and margin splines. Every field is public, static and
 * writable, so a value assigned anywhere applies to all later readers. Most values are fixed
 * literals, while spline thickness and colors come from Config.
 */
using DentalData;
using System.Drawing;

namespace DentalProcessorControls
{
    public class ProstheticModelAnalysisStyle
    {
        public static double SphereMarkerPointOpacity = 1.0;
        public static double SphereMarkerRadius = 0.035;
        public static Color SphereMarkerColorRed  = Color.Red;
        public static Color SphereMarkerColorBlue = Color.Blue;
        public static Color SphereMarkerColorGreen = Color.LightGreen;
        public static double PlaneOpacity = 0.3;
        public static Color PlaneColor = Color.Red;
        public static Color OcclusalPlaneColor = Color.Green;
        public static double IntersectionLinesThickness = 2.0;
        public static double IntersectionLinesOpacity = 1.0;
        /// <summary>
        /// Copied once from the application setting during static initialization, so later changes
        /// to that setting do not reach this field.
        /// </summary>
        public static double SplineThickness = Config.ApplicationSettings.PreparationMarginSplineThickness;
        public static double SplineControlPointRadius = 0.2;
        public static double SplineControlPointRadiusNearMouse = 0.25;
        public static double PlaneBorderThickness = 2.0;
        public static Color LabialSurfaceLimitColor = Color.Red;
        public static double PlaneRadiusFactor = 0.4;
        public static Color InnerCorrectionAreaLinesColor = Color.Green;
        public static Color OuterCorrectionAreaLinesColor = Color.Blue;
        public static Color BasicStaticLinesColor = Color.Red;
        public static Color FinalSetupPlaneColor = Color.Red;
        public static bool SphereLighting = true;        
        /// <summary>
        /// Expression-bodied, so each read queries Config.ColorParams again and picks up the
        /// current color.
        /// </summary>
        public static Color SplineColor => Config.ColorParams.GetColor("ProstheticBaseMargin");
        public static Color SplineControlPointColor => Config.ColorParams.GetColor("ProstheticBaseMarginControlPoints");
    }
}
