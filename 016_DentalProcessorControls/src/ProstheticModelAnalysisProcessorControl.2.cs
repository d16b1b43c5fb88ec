using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.JawRelation;
using DentalHelperLib;
using DentalProcessors;
using ErrorHandling;
using GalaSoft.MvvmLight;
using TeethUI;
using WPFToothControl;
using DentalNesting.Interfaces;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ProstheticModelAnalysisProcessorControl.xaml
    /// </summary>
    public partial class ProstheticModelAnalysisProcessorControl : IProcessorControl, IHotkeyHandler
    {


        /// <summary>
        /// Upper right outer correction plane, spanned by the segment from the right upper first
        /// premolar to the right upper molar point and by the occlusal axis. Example: premolar
        /// (0,0,0), molar (10,0,0) and axis (0,0,1) give position (5,0,0) and, with the usual cross
        /// product, normal (0,-10,0), normalized to (0,-1,0).
        /// </summary>
        private void AutoDetectOuterCorrection_UpperRight()
        {
            // In this method m_OcclusalPlane is only tested for null; its location is not used,
            // and the direction comes from AxisOcclusal. If any input is missing, the stored plane
            // and its drawn lines stay as they were.
            if (m_MolarPoint_UpperRight != null && m_FirstPremolarPosition_RightUpper != null && m_OcclusalPlane != null && AxisOcclusal != Vec3.NaN && UpperJaw != null)
            {
                // Midpoint of the segment: the start point plus half of the difference vector.
                Vec3 planePos = m_FirstPremolarPosition_RightUpper.Location + (m_MolarPoint_UpperRight.Location - m_FirstPremolarPosition_RightUpper.Location) / 2;
                // The normal is perpendicular to both the segment and the occlusal axis, so the
                // plane contains the segment and stands upright on the occlusal plane. Swapping
                // the two landmarks flips the normal but gives the same plane. A segment parallel
                // to the axis makes the cross product zero.
                var planeNorm = (m_MolarPoint_UpperRight.Location - m_FirstPremolarPosition_RightUpper.Location).Cross(AxisOcclusal).GetNormalized(); 

                m_OuterCorrectionUpper_Right_Plane = new CPlane(planeNorm, planePos);
                // The drawn-object field is passed by ref, so the helper can assign a new object
                // back into m_OuterCorrectionUpper_Right. The plane itself is kept in its own
                // field for the final setup computation.
                ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref m_OuterCorrectionUpper_Right, m_OuterCorrectionUpper_Right_Plane, UpperJaw, m_OuterCorrectionAreaLinesColor, m_IntersectionLinesThickness, m_IntersectionLinesOpacity);
            }
        }

        /// <summary>
        /// Same construction for the upper left inner correction area. The second landmark is the
        /// point in m_RaphePterygomandibularis_Left instead of a molar point, and the inner
        /// correction color is used.
        /// </summary>
        private void AutoDetectInnerCorrection_UpperLeft()
        {
            if (m_RaphePterygomandibularis_Left != null && m_FirstPremolarPosition_LeftUpper != null && m_OcclusalPlane != null && AxisOcclusal != Vec3.NaN && UpperJaw != null)
            {
                Vec3 planePos = m_FirstPremolarPosition_LeftUpper.Location + (m_RaphePterygomandibularis_Left.Location - m_FirstPremolarPosition_LeftUpper.Location) / 2;
                var planeNorm = (m_RaphePterygomandibularis_Left.Location - m_FirstPremolarPosition_LeftUpper.Location).Cross(AxisOcclusal).GetNormalized();

                m_InnerCorrectionUpper_Left_Plane = new CPlane(planeNorm, planePos);
                ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref m_InnerCorrectionUpper_Left, m_InnerCorrectionUpper_Left_Plane, UpperJaw, m_InnerCorrectionAreaLinesColor, m_IntersectionLinesThickness, m_IntersectionLinesOpacity);
            }
        }

        /// <summary>
        /// Right-side twin of AutoDetectInnerCorrection_UpperLeft, using the right raphe point and
        /// the right upper first premolar.
        /// </summary>
        private void AutoDetectInnerCorrection_UpperRight()
        {
            if (m_RaphePterygomandibularis_Right != null && m_FirstPremolarPosition_RightUpper != null && m_OcclusalPlane != null && AxisOcclusal != Vec3.NaN && UpperJaw != null)
            {
                Vec3 planePos = m_FirstPremolarPosition_RightUpper.Location + (m_RaphePterygomandibularis_Right.Location - m_FirstPremolarPosition_RightUpper.Location) / 2;
                var planeNorm = (m_RaphePterygomandibularis_Right.Location - m_FirstPremolarPosition_RightUpper.Location).Cross(AxisOcclusal).GetNormalized();

                m_InnerCorrectionUpper_Right_Plane = new CPlane(planeNorm, planePos);
                ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref m_InnerCorrectionUpper_Right, m_InnerCorrectionUpper_Right_Plane, UpperJaw, m_InnerCorrectionAreaLinesColor, m_IntersectionLinesThickness, m_IntersectionLinesOpacity);
            }
        }

        /// <summary>
        /// Lower left basic static plane. The back landmark depends on Mode. In SetupModel it is
        /// the lower left molar point; in every other mode it is the left tuberculum center. Either
        /// can be null, hence the nullable Vec3.
        /// </summary>
        private void AutoDetectBasicStatic_LowerLeft()
        {
            var molar = Mode == ProstheticModelAnalysisData.ModelAnalyseType.SetupModel
                ? (m_MolarPoint_LowerLeft == null ? (Vec3?)null : m_MolarPoint_LowerLeft.Location)
                : TuberculumAlveolareMandibulaeLeftCenterOrNull;

            // The null test is on the chosen nullable point, so outside SetupModel no molar point
            // is needed. Outside SetupModel, a missing tuberculum center blocks the update.
            if (m_FirstPremolarPosition_LeftLower != null && molar != null && m_OcclusalPlane != null && AxisOcclusal != Vec3.NaN && LowerJaw != null)
            {
                // molar.Value cannot throw here because the guard above ensures molar has a value.
                Vec3 planePos = m_FirstPremolarPosition_LeftLower.Location + (molar.Value - m_FirstPremolarPosition_LeftLower.Location) / 2;
                var planeNorm = (molar.Value - m_FirstPremolarPosition_LeftLower.Location).Cross(AxisOcclusal).GetNormalized();

                m_BasicStaticLower_Left_Plane = new CPlane(planeNorm, planePos);
                ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref m_BasicStaticLower_Left, m_BasicStaticLower_Left_Plane, LowerJaw, m_BasicStaticLinesColor, m_IntersectionLinesThickness, m_IntersectionLinesOpacity);
            }
        }

        /// <summary>
        /// Right-side twin of AutoDetectBasicStatic_LowerLeft, with the same Mode rule for choosing
        /// the back landmark.
        /// </summary>
        private void AutoDetectBasicStatic_LowerRight()
        {
            var molar = Mode == ProstheticModelAnalysisData.ModelAnalyseType.SetupModel
                ? (m_MolarPoint_LowerRight == null ? (Vec3?)null : m_MolarPoint_LowerRight.Location)
                : TuberculumAlveolareMandibulaeRightCenterOrNull;

            if (m_FirstPremolarPosition_RightLower != null && molar != null && m_OcclusalPlane != null && AxisOcclusal != Vec3.NaN && LowerJaw != null)
            {
                Vec3 planePos = m_FirstPremolarPosition_RightLower.Location + (molar.Value - m_FirstPremolarPosition_RightLower.Location) / 2;
                var planeNorm = (molar.Value - m_FirstPremolarPosition_RightLower.Location).Cross(AxisOcclusal).GetNormalized();

                m_BasicStaticLower_Right_Plane = new CPlane(planeNorm, planePos);
                ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref m_BasicStaticLower_Right, m_BasicStaticLower_Right_Plane, LowerJaw, m_BasicStaticLinesColor, m_IntersectionLinesThickness, m_IntersectionLinesOpacity);
            }
        }

        /// <summary>
        /// Lower left outer correction plane. Without m_PlaceSecondMolar the back landmark is the
        /// lower left molar point, as in the upper outer correction. With it, the back landmark
        /// becomes a point on the left tuberculum, searched against a helper plane through the
        /// premolar and the tuberculum center, and a sphere marker is placed there.
        /// </summary>
        private void AutoDetectOuterCorrection_LowerLeft()
        {
            // The molar point is required even when m_PlaceSecondMolar is set and that point ends
            // up unused.
            if (m_MolarPoint_LowerLeft != null && m_FirstPremolarPosition_LeftLower != null && m_OcclusalPlane != null && AxisOcclusal != Vec3.NaN && LowerJaw != null)
            {
                Vec3 outMostPoint;
                if (m_PlaceSecondMolar)
                {
                    // Returning here leaves m_OuterCorrectionLower_Left_Plane, its drawn lines and
                    // any earlier marker untouched.
                    if (TuberculumAlveolareMandibulaeLeftCenterOrNull == null)
                        return;

                    // The helper plane is built like the final one but through the tuberculum
                    // center. It is only passed to the finder and never stored. Its normal is not
                    // negated here, while the right outer method and this side's inner method
                    // negate theirs.
                    Vec3 planePos = m_FirstPremolarPosition_LeftLower.Location + (TuberculumAlveolareMandibulaeLeftCenterOrNull.Value - m_FirstPremolarPosition_LeftLower.Location) / 2;
                    var planeNorm = (TuberculumAlveolareMandibulaeLeftCenterOrNull.Value - m_FirstPremolarPosition_LeftLower.Location).Cross(AxisOcclusal).GetNormalized();

                    // Only a SplineCurveDrawingInterface is searched; any other object type falls
                    // back to the tuberculum center.
                    if (m_TuberculumAlveolareMandibulae_Left is SplineCurveDrawingInterface)
                        outMostPoint = ProstheticModelAnalysisProcessor.FindTuberculumAlveolareMandibulaeOutmostPoint((m_TuberculumAlveolareMandibulae_Left as SplineCurveDrawingInterface), new CPlane(planeNorm, planePos));
                    else
                        outMostPoint = TuberculumAlveolareMandibulaeLeftCenterOrNull.Value;

                    // The old marker is disposed before the field is overwritten, so it is not
                    // left without a reference.
                    if (m_TuberculumAlveolareMandibulae_OutmostPoint_Left != null)
                    {
                        m_TuberculumAlveolareMandibulae_OutmostPoint_Left.Dispose();
                    }
                    // The marker takes the outer correction line color, matching the plane it
                    // defines.
                    m_TuberculumAlveolareMandibulae_OutmostPoint_Left = GetScene().AddSphereMarker(outMostPoint, m_SphereMarkerRadius, m_OuterCorrectionAreaLinesColor);
                    m_TuberculumAlveolareMandibulae_OutmostPoint_Left.Lighting = m_SphereLighting;
                    m_TuberculumAlveolareMandibulae_OutmostPoint_Left.Opacity = m_SphereMarkerPointOpacity;
                }
                else                
                    outMostPoint = m_MolarPoint_LowerLeft.Location;

                {
                    // The final plane uses the chosen point with the same midpoint and
                    // cross-product rule. Its normal is not negated, whichever branch chose the
                    // point.
                    Vec3 planePos = m_FirstPremolarPosition_LeftLower.Location + (outMostPoint - m_FirstPremolarPosition_LeftLower.Location) / 2;
                    var planeNorm = (outMostPoint - m_FirstPremolarPosition_LeftLower.Location).Cross(AxisOcclusal).GetNormalized();

                    m_OuterCorrectionLower_Left_Plane = new CPlane(planeNorm, planePos);
                    ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref m_OuterCorrectionLower_Left, m_OuterCorrectionLower_Left_Plane, LowerJaw, m_OuterCorrectionAreaLinesColor, m_IntersectionLinesThickness, m_IntersectionLinesOpacity);
                }
            }
        }

        /// <summary>
        /// Right-side twin of AutoDetectOuterCorrection_LowerLeft. Apart from the side, the only
        /// change is the negated helper-plane normal.
        /// </summary>
        private void AutoDetectOuterCorrection_LowerRight()
        {
            if (m_MolarPoint_LowerRight != null && m_FirstPremolarPosition_RightLower != null && m_OcclusalPlane != null && AxisOcclusal != Vec3.NaN && LowerJaw != null)
            {
                Vec3 outMostPoint;
                if (m_PlaceSecondMolar)
                {
                    if (TuberculumAlveolareMandibulaeRightCenterOrNull == null)
                        return;

                    Vec3 planePos = m_FirstPremolarPosition_RightLower.Location + (TuberculumAlveolareMandibulaeRightCenterOrNull.Value - m_FirstPremolarPosition_RightLower.Location) / 2;
                    // Negated, unlike the left outer helper plane; the final plane computed below
                    // is not negated.
                    var planeNorm = -(TuberculumAlveolareMandibulaeRightCenterOrNull.Value - m_FirstPremolarPosition_RightLower.Location).Cross(AxisOcclusal).GetNormalized();

                    if (m_TuberculumAlveolareMandibulae_Right is SplineCurveDrawingInterface)
                        outMostPoint = ProstheticModelAnalysisProcessor.FindTuberculumAlveolareMandibulaeOutmostPoint(m_TuberculumAlveolareMandibulae_Right as SplineCurveDrawingInterface, new CPlane(planeNorm, planePos));
                    else
                        outMostPoint = TuberculumAlveolareMandibulaeRightCenterOrNull.Value;

                    if (m_TuberculumAlveolareMandibulae_OutmostPoint_Right != null)
                    {
                        m_TuberculumAlveolareMandibulae_OutmostPoint_Right.Dispose();
                    }
                    m_TuberculumAlveolareMandibulae_OutmostPoint_Right = GetScene().AddSphereMarker(outMostPoint, m_SphereMarkerRadius, m_OuterCorrectionAreaLinesColor);
                    m_TuberculumAlveolareMandibulae_OutmostPoint_Right.Lighting = m_SphereLighting;
                    m_TuberculumAlveolareMandibulae_OutmostPoint_Right.Opacity = m_SphereMarkerPointOpacity;
                }
                else
                    outMostPoint = m_MolarPoint_LowerRight.Location;

                {
                    Vec3 planePos = m_FirstPremolarPosition_RightLower.Location + (outMostPoint - m_FirstPremolarPosition_RightLower.Location) / 2;
                    var planeNorm = (outMostPoint - m_FirstPremolarPosition_RightLower.Location).Cross(AxisOcclusal).GetNormalized();

                    m_OuterCorrectionLower_Right_Plane = new CPlane(planeNorm, planePos);
                    ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref m_OuterCorrectionLower_Right, m_OuterCorrectionLower_Right_Plane, LowerJaw, m_OuterCorrectionAreaLinesColor, m_IntersectionLinesThickness, m_IntersectionLinesOpacity);
                }
            }
        }

        /// <summary>
        /// Lower left inner correction plane. The back landmark always comes from the tuberculum:
        /// its center is required and is replaced by the point the finder returns when the drawing
        /// is a spline. The sphere marker is placed on every call that passes the guard, whether or
        /// not m_PlaceSecondMolar is set, and no molar point is needed.
        /// </summary>
        private void AutoDetectInnerCorrection_LowerLeft()
        {
            if (TuberculumAlveolareMandibulaeLeftCenterOrNull != null && m_FirstPremolarPosition_LeftLower != null && m_OcclusalPlane != null && AxisOcclusal != Vec3.NaN && LowerJaw != null)
            {
                Vec3 planePos = m_FirstPremolarPosition_LeftLower.Location + (TuberculumAlveolareMandibulaeLeftCenterOrNull.Value - m_FirstPremolarPosition_LeftLower.Location) / 2;
                // Negated compared with the helper normal in AutoDetectOuterCorrection_LowerLeft.
                // FindTuberculumAlveolareMandibulaeOutmostPoint is called with the same spline and
                // plane position there and here, so the normal's sign is the only difference in
                // its arguments.
                var planeNorm = -(TuberculumAlveolareMandibulaeLeftCenterOrNull.Value - m_FirstPremolarPosition_LeftLower.Location).Cross(AxisOcclusal).GetNormalized();

                Vec3 innerMostPoint;
                if (m_TuberculumAlveolareMandibulae_Left is SplineCurveDrawingInterface)
                    innerMostPoint = ProstheticModelAnalysisProcessor.FindTuberculumAlveolareMandibulaeOutmostPoint(m_TuberculumAlveolareMandibulae_Left as SplineCurveDrawingInterface, new CPlane(planeNorm, planePos));
                else
                    innerMostPoint = TuberculumAlveolareMandibulaeLeftCenterOrNull.Value;

                if (m_TuberculumAlveolareMandibulae_InnermostPoint_Left != null)
                {
                    m_TuberculumAlveolareMandibulae_InnermostPoint_Left.Dispose();
                }
                // The marker takes the inner correction color, unlike the outer correction marker.
                m_TuberculumAlveolareMandibulae_InnermostPoint_Left = GetScene().AddSphereMarker(innerMostPoint, m_SphereMarkerRadius, m_InnerCorrectionAreaLinesColor);
                m_TuberculumAlveolareMandibulae_InnermostPoint_Left.Lighting = m_SphereLighting;
                m_TuberculumAlveolareMandibulae_InnermostPoint_Left.Opacity = m_SphereMarkerPointOpacity;                
                
                {
                    // planePos2 and planeNorm2 need new names because C# forbids reusing the
                    // enclosing block's local names inside this nested block.
                    Vec3 planePos2 = m_FirstPremolarPosition_LeftLower.Location + (innerMostPoint - m_FirstPremolarPosition_LeftLower.Location) / 2;
                    var planeNorm2 = (innerMostPoint - m_FirstPremolarPosition_LeftLower.Location).Cross(AxisOcclusal).GetNormalized();

                    m_InnerCorrectionLower_Left_Plane = new CPlane(planeNorm2, planePos2);
                    ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref m_InnerCorrectionLower_Left, m_InnerCorrectionLower_Left_Plane, LowerJaw, m_InnerCorrectionAreaLinesColor, m_IntersectionLinesThickness, m_IntersectionLinesOpacity);
                }
            }
        }

        /// <summary>
        /// Right-side twin of AutoDetectInnerCorrection_LowerLeft. Here the helper normal is not
        /// negated, the reverse of the sign used by the right outer method.
        /// </summary>
        private void AutoDetectInnerCorrection_LowerRight()
        {
            if (TuberculumAlveolareMandibulaeRightCenterOrNull != null && m_FirstPremolarPosition_RightLower != null && m_OcclusalPlane != null && AxisOcclusal != Vec3.NaN && LowerJaw != null)
            {
                Vec3 planePos = m_FirstPremolarPosition_RightLower.Location + (TuberculumAlveolareMandibulaeRightCenterOrNull.Value - m_FirstPremolarPosition_RightLower.Location) / 2;
                var planeNorm = (TuberculumAlveolareMandibulaeRightCenterOrNull.Value - m_FirstPremolarPosition_RightLower.Location).Cross(AxisOcclusal).GetNormalized();

                Vec3 innerMostPoint;

                if (m_TuberculumAlveolareMandibulae_Right is SplineCurveDrawingInterface)
                    innerMostPoint = ProstheticModelAnalysisProcessor.FindTuberculumAlveolareMandibulaeOutmostPoint(m_TuberculumAlveolareMandibulae_Right as SplineCurveDrawingInterface, new CPlane(planeNorm, planePos));
                else
                    innerMostPoint = TuberculumAlveolareMandibulaeRightCenterOrNull.Value;

                if (m_TuberculumAlveolareMandibulae_InnermostPoint_Right != null)
                {
                    m_TuberculumAlveolareMandibulae_InnermostPoint_Right.Dispose();
                }
                m_TuberculumAlveolareMandibulae_InnermostPoint_Right = GetScene().AddSphereMarker(innerMostPoint, m_SphereMarkerRadius, m_InnerCorrectionAreaLinesColor);
                m_TuberculumAlveolareMandibulae_InnermostPoint_Right.Lighting = m_SphereLighting;
                m_TuberculumAlveolareMandibulae_InnermostPoint_Right.Opacity = m_SphereMarkerPointOpacity;

                {
                    Vec3 planePos2 = m_FirstPremolarPosition_RightLower.Location + (innerMostPoint - m_FirstPremolarPosition_RightLower.Location) / 2;
                    var planeNorm2 = (innerMostPoint - m_FirstPremolarPosition_RightLower.Location).Cross(AxisOcclusal).GetNormalized();

                    m_InnerCorrectionLower_Right_Plane = new CPlane(planeNorm2, planePos2);
                    ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref m_InnerCorrectionLower_Right, m_InnerCorrectionLower_Right_Plane, LowerJaw, m_InnerCorrectionAreaLinesColor, m_IntersectionLinesThickness, m_IntersectionLinesOpacity);
                }
            }
        }

        /// <summary>
        /// Derives the four final setup line planes and the eight common correction planes (outer
        /// and inner, both jaws, both sides) from the twelve basic static and correction plane
        /// fields. UpdateAndVisualizeFinalSetupLines then adjusts the final planes, and each valid
        /// one is drawn on its jaw.
        /// </summary>
        private void AutoDetectFinalSetupLinesAndCommonCorrectionAreas()
        {
            // Among the side landmarks only the lower left premolar and the left tuberculum are
            // checked. The side plane fields are passed on as stored.
            if (m_OcclusalPlane == null || AxisOcclusal.isNaN || RapheMedianPlaneLowerJawToUseInCurrentMode == null || m_RapheMedianPlaneUpperJaw == null || UpperJaw == null || LowerJaw == null || m_FirstPremolarPosition_LeftLower == null || m_TuberculumAlveolareMandibulae_Left == null)
                return;

            // The occlusal plane takes AxisOcclusal as its normal and the occlusal object's
            // location as a point on it.
            var cOcclusalPlane = new CPlane(AxisOcclusal, m_OcclusalPlane.Location);
            // The raphe median objects are read as CylinderObject: the cylinder's axis direction
            // becomes the plane normal and its location a point on the plane. The lower one comes
            // from RapheMedianPlaneLowerJawToUseInCurrentMode, the upper one straight from its
            // field.
            var cMedianPlaneLowerJaw = new CPlane((RapheMedianPlaneLowerJawToUseInCurrentMode as CylinderObject).AxisDirection, (RapheMedianPlaneLowerJawToUseInCurrentMode as CylinderObject).Location);
            var cMedianPlaneUpperJaw = new CPlane((m_RapheMedianPlaneUpperJaw as CylinderObject).AxisDirection, (m_RapheMedianPlaneUpperJaw as CylinderObject).Location);

            try
            {
                // The out arguments write directly into the fields. If this call throws after
                // assigning some of them, those fields keep the new values while the rest keep
                // their old ones.
                ProstheticModelAnalysisData.FindFinalSetupLines(
                    cOcclusalPlane,
                    cMedianPlaneLowerJaw,
                    cMedianPlaneUpperJaw,
                    m_BasicStaticLower_Left_Plane,
                    m_BasicStaticLower_Right_Plane,
                    m_BasicStaticUpper_Left_Plane,
                    m_BasicStaticUpper_Right_Plane,
                    m_OuterCorrectionLower_Left_Plane,
                    m_OuterCorrectionLower_Right_Plane,
                    m_OuterCorrectionUpper_Left_Plane,
                    m_OuterCorrectionUpper_Right_Plane,
                    m_InnerCorrectionLower_Left_Plane,
                    m_InnerCorrectionLower_Right_Plane,
                    m_InnerCorrectionUpper_Left_Plane,
                    m_InnerCorrectionUpper_Right_Plane,
                    LowerJaw,
                    UpperJaw,
                    out m_FinalSetupLineLower_Left_Plane,
                    out m_FinalSetupLineLower_Right_Plane,
                    out m_FinalSetupLineUpper_Left_Plane,
                    out m_FinalSetupLineUpper_Right_Plane,
                    out m_CommonOuterCorrectionLower_Left_Plane,
                    out m_CommonOuterCorrectionLower_Right_Plane,
                    out m_CommonOuterCorrectionUpper_Left_Plane,
                    out m_CommonOuterCorrectionUpper_Right_Plane,
                    out m_CommonInnerCorrectionLower_Left_Plane,
                    out m_CommonInnerCorrectionLower_Right_Plane,
                    out m_CommonInnerCorrectionUpper_Left_Plane,
                    out m_CommonInnerCorrectionUpper_Right_Plane);

                // The first argument is Vec3.NaN. The four final setup planes are passed by ref so
                // this call can replace them before they are drawn; the basic static and common
                // correction planes are only read.
                ProstheticModelAnalysisProcessor.UpdateAndVisualizeFinalSetupLines(
                    Vec3.NaN,
                    cOcclusalPlane,
                    cMedianPlaneLowerJaw,
                    cMedianPlaneUpperJaw,
                    LowerJaw,
                    UpperJaw,
                    m_BasicStaticLower_Left_Plane,
                    m_BasicStaticLower_Right_Plane,
                    m_BasicStaticUpper_Left_Plane,
                    m_BasicStaticUpper_Right_Plane,
                    ref m_FinalSetupLineLower_Left_Plane,
                    ref m_FinalSetupLineLower_Right_Plane,
                    ref m_FinalSetupLineUpper_Left_Plane,
                    ref m_FinalSetupLineUpper_Right_Plane,
                    m_CommonOuterCorrectionLower_Left_Plane,
                    m_CommonOuterCorrectionLower_Right_Plane,
                    m_CommonOuterCorrectionUpper_Left_Plane,
                    m_CommonOuterCorrectionUpper_Right_Plane,
                    m_CommonInnerCorrectionLower_Left_Plane,
                    m_CommonInnerCorrectionLower_Right_Plane,
                    m_CommonInnerCorrectionUpper_Left_Plane,
                    m_CommonInnerCorrectionUpper_Right_Plane);


                // Each final plane is drawn only if IsValid, lower ones on LowerJaw and upper ones
                // on UpperJaw, in the basic static color. An invalid plane leaves its previously
                // drawn object untouched.
                if (m_FinalSetupLineLower_Left_Plane.IsValid)
                    ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref m_FinalSetupLineLower_Left, m_FinalSetupLineLower_Left_Plane, LowerJaw, m_BasicStaticLinesColor, m_IntersectionLinesThickness, m_IntersectionLinesOpacity);
                if (m_FinalSetupLineUpper_Left_Plane.IsValid)
                    ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref m_FinalSetupLineUpper_Left, m_FinalSetupLineUpper_Left_Plane, UpperJaw, m_BasicStaticLinesColor, m_IntersectionLinesThickness, m_IntersectionLinesOpacity);
                if (m_FinalSetupLineLower_Right_Plane.IsValid)
                    ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref m_FinalSetupLineLower_Right, m_FinalSetupLineLower_Right_Plane, LowerJaw, m_BasicStaticLinesColor, m_IntersectionLinesThickness, m_IntersectionLinesOpacity);
                if (m_FinalSetupLineUpper_Right_Plane.IsValid)
                    ProstheticModelAnalysisProcessor.CreateOrUpdatePlaneObjectIntersections(ref m_FinalSetupLineUpper_Right, m_FinalSetupLineUpper_Right_Plane, UpperJaw, m_BasicStaticLinesColor, m_IntersectionLinesThickness, m_IntersectionLinesOpacity);
            }
            catch (Exception ex)
            {
                // An exception from either computation or from drawing is shown by its message
                // only and is not rethrown, so the caller carries on.
                SolverenMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Recomputes only the eight common correction planes, with the same call and inputs as
        /// AutoDetectFinalSetupLinesAndCommonCorrectionAreas. The final setup line fields and all
        /// drawn objects stay unchanged.
        /// </summary>
        private void AutoDetectCommonCorrectionAreas()
        {
            // Same guard as the final setup method, so both refuse to run under the same
            // conditions.
            if (m_OcclusalPlane == null || AxisOcclusal.isNaN || RapheMedianPlaneLowerJawToUseInCurrentMode == null || m_RapheMedianPlaneUpperJaw == null || UpperJaw == null || LowerJaw == null || m_FirstPremolarPosition_LeftLower == null || m_TuberculumAlveolareMandibulae_Left == null)
                return;

            var cOcclusalPlane = new CPlane(AxisOcclusal, m_OcclusalPlane.Location);
            var cMedianPlaneLowerJaw = new CPlane((RapheMedianPlaneLowerJawToUseInCurrentMode as CylinderObject).AxisDirection, (RapheMedianPlaneLowerJawToUseInCurrentMode as CylinderObject).Location);
            var cMedianPlaneUpperJaw = new CPlane((m_RapheMedianPlaneUpperJaw as CylinderObject).AxisDirection, (m_RapheMedianPlaneUpperJaw as CylinderObject).Location);

            try
            {
                // All four final setup outputs go into this one local. C# allows the same variable
                // for several out arguments, and the value left in tmp is not used.
                CPlane tmp;

                ProstheticModelAnalysisData.FindFinalSetupLines(
                    cOcclusalPlane,
                    cMedianPlaneLowerJaw,
                    cMedianPlaneUpperJaw,
                    m_BasicStaticLower_Left_Plane,
                    m_BasicStaticLower_Right_Plane,
                    m_BasicStaticUpper_Left_Plane,
                    m_BasicStaticUpper_Right_Plane,
                    m_OuterCorrectionLower_Left_Plane,
                    m_OuterCorrectionLower_Right_Plane,
                    m_OuterCorrectionUpper_Left_Plane,
                    m_OuterCorrectionUpper_Right_Plane,
                    m_InnerCorrectionLower_Left_Plane,
                    m_InnerCorrectionLower_Right_Plane,
                    m_InnerCorrectionUpper_Left_Plane,
                    m_InnerCorrectionUpper_Right_Plane,
                    LowerJaw,
                    UpperJaw,
                    out tmp,
                    out tmp,
                    out tmp,
                    out tmp,
                    out m_CommonOuterCorrectionLower_Left_Plane ,
                    out m_CommonOuterCorrectionLower_Right_Plane,
                    out m_CommonOuterCorrectionUpper_Left_Plane,
                    out m_CommonOuterCorrectionUpper_Right_Plane,
                    out m_CommonInnerCorrectionLower_Left_Plane ,
                    out m_CommonInnerCorrectionLower_Right_Plane,
                    out m_CommonInnerCorrectionUpper_Left_Plane ,
                    out m_CommonInnerCorrectionUpper_Right_Plane );
            }
            catch (Exception ex)
            {
                // Reported the same way as in the final setup method: message only, no rethrow.
                // The common plane fields may be only partly updated.
                SolverenMessageBox.Show(ex.Message);
            }
        }



    }


}
