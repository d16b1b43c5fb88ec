/*
 * Builds the table that ties each prosthetic model analysis tab to an AnalysisStep. Each step
 * holds a Name, an ImageName, its own tab, a predicate AllowAcceptModelAnalysis and a function
 * GetCorrespondingViewerObjects; some steps also carry RequiredSteps (prerequisite tabs per
 * analysis type) and a RemoveData callback. The predicates and list functions take the current
 * ModelAnalyseType and read m_Data, m_Visualization, m_processor and the application settings each
 * time they run, not when the table is built. The code distinguishes SingleArch,
 * RestorationUpperJaw and RestorationLowerJaw. SingleArch is further split by
 * m_processor.ApplicapleTeethAreLowerOrUpper, where a null flag counts as false. For an analysis
 * type a step does not concern, the predicate returns true and the list function returns an empty
 * list.
 */
using DentalBaseDotNet;
using DentalData;
using DentalData.Config;
using DentalHelperLib;

using System.Collections.Generic;
using System.Windows.Controls;

namespace DentalProcessorControls;

public partial class ProstheticModelAnalysisProcessorControl
{
    /// <summary>
    /// Must run only after the tab fields have been assigned, because every TabItem becomes a
    /// dictionary key and the initializer's Add calls throw ArgumentNullException on a null key.
    /// The method replaces m_AnalysisStepPerTab with a brand new dictionary, so calling it again
    /// drops the previous AnalysisStep instances. Mode is read once here and handed to each
    /// AnalysisStep constructor, so a later change to Mode does not reach these instances. The
    /// lambdas, in contrast, capture this and see the current fields on each call.
    /// </summary>
    private void InitializeAnalysisStepForTab()
    {
        // The collection initializer calls Dictionary.Add for each pair, so each tab may appear
        // only once. A repeated TabItem throws ArgumentException before the field is assigned,
        // which leaves m_AnalysisStepPerTab at its old value. Each step's TabItem property is set
        // to the same tab as its key. RequiredSteps lists name tab fields, not dictionary entries,
        // so a step can name a tab whose own entry comes later, as the upper raphe step does with
        // tabMolarPointsSingleArch.
        m_AnalysisStepPerTab = new Dictionary<TabItem, AnalysisStep>()
            {
                {
                    tabOcclusalPlane,   new AnalysisStep(Mode)
                                    {
                                        Name = "ProstheticModelAnalysis.tabOcclusalPlane",
                                        ImageName = "ProstheticModelAnalysis_OcclusalPlane",
                                        TabItem = tabOcclusalPlane,
                                        AllowAcceptModelAnalysis = mt => { return m_Data.OcclusalPlane.GetValueOrDefault(CPlane.NaN).IsValid; },
                                        GetCorrespondingViewerObjects = mt =>
                                        {
                                            // The occlusal plane step is the only one in the table
                                            // whose accept predicate ignores mt: a valid
                                            // m_Data.OcclusalPlane is required for every analysis
                                            // type. A null plane is turned into CPlane.NaN first,
                                            // so it is judged by the same IsValid test as a set
                                            // plane. The plane and its border from m_Visualization
                                            // are listed for every type, and a null object is
                                            // skipped. The occlusal plane tab appears in most
                                            // RequiredSteps lists further down.
                                            List<ViewerObject> rs = [];
                                            if (m_Visualization.OcclusalPlane != null) rs.Add(m_Visualization.OcclusalPlane);

                                            if (m_Visualization.OcclusalPlaneBorder != null) rs.Add(m_Visualization.OcclusalPlaneBorder);
                                            return rs;
                                        }
                                    }
                },
                {
                    tabPapillaIncisiva, new AnalysisStep(Mode)
                                        {
                                            Name = "ProstheticModelAnalysis.tabPapillaIncisiva",
                                            ImageName = "ProstheticModelAnalysis_PapillaIncisiva",
                                            TabItem = tabPapillaIncisiva,
                                            AllowAcceptModelAnalysis = mt =>
                                            {
                                                // Within SingleArch the sphere is required only when
                                                // ApplicapleTeethAreLowerOrUpper is true; a false or
                                                // null flag lets the step pass with no sphere at
                                                // all. Any other type, including both restoration
                                                // types, falls through to the sphere check at the
                                                // end. That final check matches the inner one, so
                                                // the outcome depends only on whether this mt and
                                                // flag combination demands the sphere.
                                                if (mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch)
                                                {
                                                    if  ((m_processor.ApplicapleTeethAreLowerOrUpper ?? false))
                                                    {
                                                        // The sphere counts as placed only if the object
                                                        // exists and isNaN_Or_Infinity is false for its
                                                        // Location. The null test comes first in the &&
                                                        // chain, so Location is never read on a null sphere.
                                                        // A sphere object whose location failed the finite
                                                        // check blocks the step just like a missing one.
                                                        return m_Data.PapillaIncisivaSphere != null && m_Data.PapillaIncisivaSphere.Location.isNaN_Or_Infinity == false;
                                                    }
                                                    return true;
                                                }
                                                return m_Data.PapillaIncisivaSphere != null && m_Data.PapillaIncisivaSphere.Location.isNaN_Or_Infinity == false;

                                            },
                                            GetCorrespondingViewerObjects = (mt) =>
                                            {
                                                List<ViewerObject> rs = [];
                                                // && binds tighter than ||, so the condition reads
                                                // (SingleArch and flag true) or either restoration
                                                // type. Example: SingleArch with the flag null gives
                                                // false || false, and no sphere is listed.
                                                // RestorationUpperJaw lists the sphere whatever the
                                                // flag holds, matching the accept rule above.
                                                if (mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch && (m_processor.ApplicapleTeethAreLowerOrUpper ?? false) ||
                                                (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw || mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw))
                                                {
                                                    if (m_Data.PapillaIncisivaSphere != null) rs.Add(m_Data.PapillaIncisivaSphere);
                                                }
                                                // Only the lower-jaw restoration adds the
                                                // PapillaIncisiva object from m_Data and the center
                                                // line. For that type the list can hold, in order,
                                                // the sphere, that object and every element of
                                                // m_PapillaIncisivaCenterLine. RestorationUpperJaw
                                                // gets the sphere alone.
                                                if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                                {
                                                    if (m_Data.PapillaIncisiva != null) rs.Add(m_Data.PapillaIncisiva);
                                                    // m_PapillaIncisivaCenterLine is a field of this
                                                    // control, not of m_Data or m_Visualization, and
                                                    // holds several objects; AddRange appends all of
                                                    // them.
                                                    if (m_PapillaIncisivaCenterLine != null) rs.AddRange(m_PapillaIncisivaCenterLine);
                                                }
                                                return rs;
                                            }
                                        } 
                },
                {
                    tabTuber, new AnalysisStep(Mode)
                                        {
                                            Name = "ProstheticModelAnalysis.tabTuber",
                                            ImageName = "ProstheticModelAnalysis_Tuber",
                                            TabItem = tabTuber,
                                            AllowAcceptModelAnalysis = mt =>
                                            {
                                                // The tuber step imposes conditions only on the two
                                                // restoration types; SingleArch, and any other
                                                // value, reaches the final return true.
                                                if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw ||
                                                    mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw)
                                                {
                                                   // allowed2 holds the check the two restoration types
                                                   // share: both tuber center points must pass the
                                                   // finite test. A null center is replaced by Vec3.NaN
                                                   // before isNaN_Or_Infinity is read, so a missing
                                                   // center fails the same way as a non-finite one.
                                                   var allowed2 = m_Data.TuberLeftCenterOrNull.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false && m_Data.TuberRightCenterOrNull.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                                   // The lower-jaw restoration also needs both tuber
                                                   // objects to be SplineCurveDrawingInterface curves
                                                   // with at least three control points each. The &&
                                                   // chain runs left to right and stops at the first
                                                   // false, so the as-casts are reached only after both
                                                   // is tests passed and cannot yield null there.
                                                   // Example: valid centers, left curve with 3 points
                                                   // and right with 2 gives false.
                                                   if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw) return m_Data.TuberLeft != null && m_Data.TuberLeft is SplineCurveDrawingInterface && m_Data.TuberRight != null && m_Data.TuberRight is SplineCurveDrawingInterface && allowed2 && (m_Data.TuberLeft as SplineCurveDrawingInterface).ControlPointCount >= 3 && (m_Data.TuberRight as SplineCurveDrawingInterface).ControlPointCount >= 3;
                                                   // For RestorationUpperJaw the two centers alone
                                                   // decide; the curve objects and their control point
                                                   // counts are not examined.
                                                   return allowed2;
                                                }
                                                return true;

                                            },
                                            GetCorrespondingViewerObjects = (mt) =>
                                            {
                                                List<ViewerObject> rs = [];
                                                // The tuber curves are taken straight from m_Data
                                                // rather than from m_Visualization and are listed
                                                // for both restoration types. A null side is
                                                // skipped, so the list holds zero, one or two
                                                // objects.
                                                if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw ||
                                                    mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw)
                                                {
                                                    if (m_Data.TuberLeft != null) rs.Add(m_Data.TuberLeft);
                                                    if (m_Data.TuberRight != null) rs.Add(m_Data.TuberRight);
                                                }
                                                return rs;
                                            }
                                        }
                },
                {
                    tabRapheMedianPlaneUpperJaw,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabRapheMedianPlaneUpperJaw",
                                        ImageName = "ProstheticModelAnalysis_RapheMedianPlaneUpperJaw",
                                        TabItem = tabRapheMedianPlaneUpperJaw,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Follows the same pattern as the papilla incisiva
                                            // step: in SingleArch the upper median plane is
                                            // demanded only when the flag is true, while both
                                            // restoration types, and any other value, require it
                                            // unconditionally.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch)
                                            {
                                                if((m_processor.ApplicapleTeethAreLowerOrUpper ?? false))
                                                {
                                                    // A null plane becomes CPlane.NaN before IsValid is
                                                    // read, so an unset plane is judged by the same test
                                                    // as a set one.
                                                    return m_Data.RapheMedianPlaneUpperJaw.GetValueOrDefault(CPlane.NaN).IsValid;
                                                }
                                                return true;
                                            }
                                            return m_Data.RapheMedianPlaneUpperJaw.GetValueOrDefault(CPlane.NaN).IsValid;
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.SingleArch, new List<TabItem> {tabOcclusalPlane, tabPapillaIncisiva, tabMolarPointsSingleArch} },
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw, new List<TabItem> {tabOcclusalPlane, tabPapillaIncisiva, tabTuber} },
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> {tabOcclusalPlane, tabPapillaIncisiva, tabTuber} },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            // RequiredSteps above lists this step's prerequisite
                                            // tabs per type. SingleArch needs the occlusal plane,
                                            // papilla incisiva and tabMolarPointsSingleArch, while
                                            // both restoration types swap the molar tab for
                                            // tabTuber. This step is one of four in the table with
                                            // a RemoveData callback, here
                                            // RemoveRapheMedianPlaneUpperJawData.
                                            List<ViewerObject> rs = [];
                                            // Uses the same precedence as the papilla list:
                                            // (SingleArch and flag true) or either restoration
                                            // type. Example: SingleArch with a false flag lists
                                            // nothing; RestorationLowerJaw lists the plane and its
                                            // border if they exist.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch && (m_processor.ApplicapleTeethAreLowerOrUpper ?? false) ||
                                            (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw || mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw))
                                            {
                                                // This step reaches m_Visualization through ?., so a
                                                // null m_Visualization makes both tests false and
                                                // the list stays empty. The border is added only
                                                // after its own non-null check.
                                                if (m_Visualization?.RapheMedianPlaneUpperJaw != null) rs.Add(m_Visualization.RapheMedianPlaneUpperJaw);
                                                if (m_Visualization?.RapheMedianPlaneUpperJawBorder != null) rs.Add(m_Visualization?.RapheMedianPlaneUpperJawBorder);
                                            }
                                            return rs;
                                        },
                                        RemoveData = RemoveRapheMedianPlaneUpperJawData,
                                                }
                        },
                {
                    tabLabialSurfacesLimitUpperJaw,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabLabialSurfacesLimitUpperJaw",
                                        ImageName = "ProstheticModelAnalysis_LabialSurfacesLimitUpperJaw",
                                        TabItem = tabLabialSurfacesLimitUpperJaw,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Only RestorationLowerJaw requires the upper-jaw
                                            // labial limit plane; SingleArch and
                                            // RestorationUpperJaw pass without it. Its
                                            // RequiredSteps likewise has a single entry, for
                                            // RestorationLowerJaw: occlusal plane, papilla
                                            // incisiva and the upper raphe median plane.
                                            if (mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                return true; // Do not block next page
                                            }
                                            return m_Data.LabialSurfacesLimitUpperJaw.GetValueOrDefault(CPlane.NaN).IsValid;
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> {tabOcclusalPlane, tabPapillaIncisiva, tabRapheMedianPlaneUpperJaw} },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            List<ViewerObject> rs = [];
                                            // Listing follows the accept rule: the plane and its
                                            // border appear only in the lower-jaw restoration,
                                            // each skipped if null.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                if (m_Visualization.LabialSurfaceLimitUpper != null) rs.Add(m_Visualization.LabialSurfaceLimitUpper);
                                                if (m_Visualization.LabialSurfacesLimitUpperJawBorder != null) rs.Add(m_Visualization.LabialSurfacesLimitUpperJawBorder);
                                            }
                                            return rs;
                                        },
                                    }
                                                                            
                        },
                {
                    tabFirstRugaLateral,   new AnalysisStep(Mode)
                                        {
                                        Name = "ProstheticModelAnalysis.tabFirstRugaLateral",
                                        ImageName = "ProstheticModelAnalysis_FirstRugaLateral",
                                        TabItem = tabFirstRugaLateral,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Both restoration types need the left and the right
                                            // point of the first ruga. Each null point becomes
                                            // Vec3.NaN before the finite test, so one missing side
                                            // fails the step. SingleArch, and any other value,
                                            // passes.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw || mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw)
                                            {
                                                return m_Data.FirstRugaLateralLeft.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false &&
                                                m_Data.FirstRugaLateralRight.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                            }
                                            return true;
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            List<ViewerObject> rs = [];
                                            // Lists the left and right ruga markers for both
                                            // restoration types, matching the accept rule; a null
                                            // marker is skipped.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw || mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw)
                                            {
                                                if (m_Visualization.FirstRugaLateralLeft != null) rs.Add(m_Visualization.FirstRugaLateralLeft);
                                                if (m_Visualization.FirstRugaLateralRight != null) rs.Add(m_Visualization.FirstRugaLateralRight);
                                            }
                                            return rs;
                                        }
                                    }
                },
                {
                    tabFirstPremolarPosition_Upper,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabFirstPremolarPosition_Upper",
                                        ImageName = "ProstheticModelAnalysis_FirstPremolarPosition_Upper",
                                        TabItem = tabFirstPremolarPosition_Upper,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Within SingleArch the upper premolar points are
                                            // required only when the flag is true.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch)
                                            {
                                                // The ?: keeps the SingleArch rule in one
                                                // expression: a true flag evaluates both upper
                                                // premolar points, while a false or null flag
                                                // returns true without reading them.
                                                return  ((m_processor.ApplicapleTeethAreLowerOrUpper ?? false) ?
                                                (m_Data.FirstPremolarPositionUpperLeft.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false &&
                                                m_Data.FirstPremolarPositionUpperRight.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false) : true);
                                            }
                                            // Outside SingleArch only RestorationLowerJaw checks
                                            // the upper premolar points; RestorationUpperJaw takes
                                            // the true branch and passes without them.
                                            // RequiredSteps names only tabFirstRugaLateral, and
                                            // only for RestorationLowerJaw.
                                            return mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw ? (m_Data.FirstPremolarPositionUpperLeft.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false &&
                                                m_Data.FirstPremolarPositionUpperRight.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false) : true;
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> {tabFirstRugaLateral} },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            List<ViewerObject> rs = [];
                                            // Mirrors the accept rule: the upper premolar markers
                                            // are listed for SingleArch with the flag true and for
                                            // the lower-jaw restoration, but not for
                                            // RestorationUpperJaw. With && binding tighter than
                                            // ||, a SingleArch with a false flag lists nothing.
                                            if (
                                                mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch && (m_processor.ApplicapleTeethAreLowerOrUpper ?? false) ||
                                                mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                if (m_Visualization.FirstPremolarPositionUpperLeft != null) rs.Add(m_Visualization.FirstPremolarPositionUpperLeft);
                                                if (m_Visualization.FirstPremolarPositionUpperRight != null) rs.Add(m_Visualization.FirstPremolarPositionUpperRight);
                                            }
                                            return rs;
                                        },
                                    }                                        
                        },
                {
                    tabRaphePterygomandibularis,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabRaphePterygomandibularis",
                                        ImageName = "ProstheticModelAnalysis_RaphePterygomandibularis",
                                        TabItem = tabRaphePterygomandibularis,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Only the lower-jaw restoration needs both raphe
                                            // pterygomandibularis points, and a null point becomes
                                            // Vec3.NaN before the finite test. This tab is in turn
                                            // a prerequisite of the upper correction areas step.
                                            if (mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                return true; // Do not block next page
                                            }
                                            return m_Data.RaphePterygomandibularisLeft.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false &&
                                            m_Data.RaphePterygomandibularisRight.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            // Lists the left and right markers only for the
                                            // lower-jaw restoration, skipping any that are null.
                                            List<ViewerObject> rs = [];
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                if (m_Visualization.RaphePterygomandibularisLeft != null) rs.Add(m_Visualization.RaphePterygomandibularisLeft);
                                                if (m_Visualization.RaphePterygomandibularisRight != null) rs.Add(m_Visualization.RaphePterygomandibularisRight);
                                            }
                                            return rs;
                                        },
                                    }
            },
                {
                    tabRelievedPapillaeArea,   new AnalysisStep(Mode)
                                        {
                                        Name = "ProstheticModelAnalysis.tabRelievedPapillaeArea",
                                        ImageName = "ProstheticModelAnalysis_RelievedPapillaeArea",
                                        TabItem = tabRelievedPapillaeArea,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // The area is required only for the lower-jaw
                                            // restoration, and only while
                                            // TotalProsthesisDisableModelAnalysisStepRelievedPapillaeArea
                                            // is false. The setting is read on every call, so a
                                            // change takes effect the next time the predicate
                                            // runs. Unlike the point and plane steps there is no
                                            // validity test: any non-null area passes.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw && !ApplicationSettings.TotalProsthesisDisableModelAnalysisStepRelievedPapillaeArea)
                                            {                                                
                                                return m_Data.RelievedPapillaeArea != null;
                                            }
                                            else
                                            {
                                                return true;
                                            }
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {

                                            // Uses the same two conditions as the accept rule, so
                                            // with the disabling setting on, the area is not
                                            // listed even when it exists.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw && !ApplicationSettings.TotalProsthesisDisableModelAnalysisStepRelievedPapillaeArea)
                                            {
                                                // Returns a new one-element collection holding the
                                                // area cast to ViewerObject. A null area, another
                                                // type or the disabling setting all end at the empty
                                                // collection below.
                                                if (m_Data.RelievedPapillaeArea != null) return [(ViewerObject)m_Data.RelievedPapillaeArea];                                                
                                            }
                                            return [];
                                        },
                                    }
                        },
                {
                    tabCheekFraenum,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabCheekFraenum",
                                        ImageName = "ProstheticModelAnalysis_CheekFraenum",
                                        TabItem = tabCheekFraenum,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Only the lower-jaw restoration requires both cheek
                                            // fraenum points. This tab is the sole prerequisite of
                                            // the lower premolar step for that type.
                                            if (mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                return true; // Do not block next page
                                            }
                                            return m_Data.CheekFraenumLeft.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false &&
                                            m_Data.CheekFraenumRight.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            // Lists the left and right markers only for the
                                            // lower-jaw restoration, skipping any that are null.
                                            List<ViewerObject> rs = [];
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                if (m_Visualization.CheekFraenumLeft != null) rs.Add(m_Visualization.CheekFraenumLeft);
                                                if (m_Visualization.CheekFraenumRight != null) rs.Add(m_Visualization.CheekFraenumRight);
                                            }
                                            return rs;
                                        },
                                    }
                        },
                {
                    tabFirstPremolarPosition_Lower,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabFirstPremolarPosition_Lower",
                                        ImageName = "ProstheticModelAnalysis_FirstPremolarPosition_Lower",
                                        TabItem = tabFirstPremolarPosition_Lower,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Within SingleArch this is the reverse of the upper
                                            // premolar step: a true flag passes, while a false or
                                            // null flag requires both lower premolar points.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch)
                                            {
                                                if (m_processor.ApplicapleTeethAreLowerOrUpper ?? false)
                                                {
                                                    return true; // Do not block next page
                                                }
                                                return m_Data.FirstPremolarPositionLowerLeft.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false &&
                                            m_Data.FirstPremolarPositionLowerRight.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                            }
                                            // Every non-SingleArch type, including
                                            // RestorationUpperJaw and any other value, requires
                                            // both lower premolar points; this is one of the few
                                            // predicates here with no pass-through for types
                                            // outside SingleArch. RequiredSteps lists only
                                            // tabCheekFraenum, and only for RestorationLowerJaw.
                                            return m_Data.FirstPremolarPositionLowerLeft.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false &&
                                            m_Data.FirstPremolarPositionLowerRight.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> {tabCheekFraenum} },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            List<ViewerObject> rs = [];
                                            // The ! negates only the coalesced flag, so the
                                            // condition reads (SingleArch and flag not true) or
                                            // either restoration type. Example: SingleArch with
                                            // the flag null lists the lower premolar markers, and
                                            // SingleArch with the flag true lists none.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch && !(m_processor.ApplicapleTeethAreLowerOrUpper ?? false) ||
                                            (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw || mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw))
                                            {
                                                if (m_Visualization.FirstPremolarPositionLowerLeft != null) rs.Add(m_Visualization.FirstPremolarPositionLowerLeft);
                                                if (m_Visualization.FirstPremolarPositionLowerRight != null) rs.Add(m_Visualization.FirstPremolarPositionLowerRight);
                                            }
                                            return rs;
                                        },
                                    }
                        },
                {
                    tabLingualFrenulum,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabLingualFrenulum",
                                        ImageName = "ProstheticModelAnalysis_LingualFrenulum",
                                        TabItem = tabLingualFrenulum,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Within SingleArch the lingual frenulum is required
                                            // only when the flag is false or null, the same split
                                            // as the lower premolar step.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch)
                                            {
                                                if (m_processor.ApplicapleTeethAreLowerOrUpper ?? false)
                                                {
                                                    return true; // Do not block next page
                                                }
                                                return m_Data.LingualFrenulum.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                            }
                                            // For other types the || short-circuits: any type but
                                            // RestorationLowerJaw returns true without reading the
                                            // point, so RestorationUpperJaw passes this predicate
                                            // without a lingual frenulum. For RestorationLowerJaw
                                            // a null point becomes Vec3.NaN and fails the finite
                                            // test.
                                            return mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw || m_Data.LingualFrenulum.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            List<ViewerObject> rs = [];
                                            // Lists the marker for SingleArch with a false or null
                                            // flag and for the lower-jaw restoration, matching the
                                            // accept rule.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch && !(m_processor.ApplicapleTeethAreLowerOrUpper ?? false) ||
                                            (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw))
                                            {
                                                if (m_Visualization.LingualFrenulum != null) rs.Add(m_Visualization.LingualFrenulum);
                                            }
                                            return rs;
                                        },
                                    }
                        },
                {
                    tabTuberculumAlveolareMandibulae,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabTuberculumAlveolareMandibulae",
                                        ImageName = "ProstheticModelAnalysis_TuberculumAlveolareMandibulae",
                                        TabItem = tabTuberculumAlveolareMandibulae,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Built like the tuber step: the two restoration types
                                            // are checked, and SingleArch, or any other value,
                                            // passes at the end.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw ||
                                                mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw)
                                            {
                                                // allowed2 requires both tuberculum center points to
                                                // pass the finite test for either restoration type,
                                                // with a null center replaced by Vec3.NaN.
                                                var allowed2 = m_Data.TuberculumAlveolareMandibulaeLeftCenterOrNull.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false
                                                          && m_Data.TuberculumAlveolareMandibulaeRightCenterOrNull.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                                if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                                {
                                                    {
                                                        // For RestorationLowerJaw both tuberculum objects
                                                        // must also be spline curves with at least three
                                                        // control points each. The extra braces only open a
                                                        // scope; the return inside still ends the lambda.
                                                        // Example: valid centers and curves with 4 and 3
                                                        // points gives true, but a right curve with 2 points
                                                        // gives false.
                                                        return m_Data.TuberculumAlveolareMandibulaeLeft != null && m_Data.TuberculumAlveolareMandibulaeLeft is SplineCurveDrawingInterface &&
                                                            m_Data.TuberculumAlveolareMandibulaeRight != null && m_Data.TuberculumAlveolareMandibulaeRight is SplineCurveDrawingInterface &&
                                                            allowed2 && (m_Data.TuberculumAlveolareMandibulaeLeft as SplineCurveDrawingInterface).ControlPointCount >= 3 && (m_Data.TuberculumAlveolareMandibulaeRight as SplineCurveDrawingInterface).ControlPointCount >= 3;
                                                    }
                                                }
                                                // RestorationUpperJaw is decided by the two centers
                                                // alone; the curves are not examined.
                                                return allowed2;
                                            }
                                            return true;
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            // The curves come from m_Data, not m_Visualization,
                                            // and are listed for both restoration types, with null
                                            // sides skipped.
                                            List<ViewerObject> rs = [];
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw ||
                                                mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw)
                                            {
                                                if (m_Data.TuberculumAlveolareMandibulaeLeft != null) rs.Add(m_Data.TuberculumAlveolareMandibulaeLeft);
                                                if (m_Data.TuberculumAlveolareMandibulaeRight != null) rs.Add(m_Data.TuberculumAlveolareMandibulaeRight);
                                            }
                                            return rs;
                                        }
                                    }
                },
                {
                    tabRapheMedianPlaneLowerJaw,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabRapheMedianPlaneLowerJaw",
                                        ImageName = "ProstheticModelAnalysis_RapheMedianPlaneLowerJaw",
                                        TabItem = tabRapheMedianPlaneLowerJaw,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Within SingleArch the lower median plane is demanded
                                            // only when the flag is false or null.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch)
                                            {
                                                // ?? binds tighter than ?:, so this reads (flag ??
                                                // false) ? true : plane is valid. Example: a null
                                                // flag becomes false, so the lower median plane must
                                                // be valid; a true flag passes without reading the
                                                // plane.
                                                return m_processor.ApplicapleTeethAreLowerOrUpper ?? false ? true: m_Data.RapheMedianPlaneLowerJaw.GetValueOrDefault(CPlane.NaN).IsValid;
                                            }
                                            // Among other types only RestorationLowerJaw needs the
                                            // plane, and RestorationUpperJaw passes. RequiredSteps
                                            // gives SingleArch the occlusal plane, lingual
                                            // frenulum and tabMolarPointsSingleArch, while
                                            // RestorationLowerJaw swaps the molar tab for
                                            // tabTuberculumAlveolareMandibulae.
                                            return mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw || m_Data.RapheMedianPlaneLowerJaw.GetValueOrDefault(CPlane.NaN).IsValid;
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.SingleArch, new List<TabItem> {tabOcclusalPlane, tabLingualFrenulum, tabMolarPointsSingleArch} },
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> {tabOcclusalPlane, tabLingualFrenulum, tabTuberculumAlveolareMandibulae} },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            List<ViewerObject> rs = [];
                                            // Lists the plane and its border for SingleArch with a
                                            // false or null flag and for the lower-jaw
                                            // restoration; a null object is skipped.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch && !(m_processor.ApplicapleTeethAreLowerOrUpper ?? false) ||
                                            (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw))
                                            {
                                                if (m_Visualization.RapheMedianPlaneLowerJaw != null) rs.Add(m_Visualization.RapheMedianPlaneLowerJaw);
                                                if (m_Visualization.RapheMedianPlaneLowerJawBorder != null) rs.Add(m_Visualization.RapheMedianPlaneLowerJawBorder);
                                            }
                                            return rs;
                                        },

                                    }
                },
                {
                    tabFrontalRidgeLineCenter,   new AnalysisStep(Mode)
                                        {
                                        Name = "ProstheticModelAnalysis.tabFrontalRidgeLineCenter",
                                        ImageName = "ProstheticModelAnalysis_FrontalRidgeLineCenter",
                                        TabItem = tabFrontalRidgeLineCenter,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Both restoration types require the frontal ridge
                                            // line center point, and a null point becomes Vec3.NaN
                                            // before the finite test. SingleArch, and any other
                                            // value, passes.
                                            if (mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw && mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw)
                                            {
                                                return true; // Do not block next page
                                            }                                            
                                            return m_Data.FrontalRidgeLineCenter.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> {tabOcclusalPlane, tabFirstPremolarPosition_Lower, tabRapheMedianPlaneLowerJaw} },
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw, new List<TabItem> {tabOcclusalPlane, tabFirstPremolarPosition_Lower, tabRapheMedianPlaneUpperJaw} },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            // RequiredSteps before this function differ only in
                                            // the raphe tab: RestorationLowerJaw lists the lower
                                            // median plane and RestorationUpperJaw the upper one,
                                            // both next to the occlusal plane and the lower
                                            // premolar tab. This step also supplies
                                            // RemoveFrontalRidgeLineCenterData as RemoveData.
                                            List<ViewerObject> rs = [];
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw ||
                                            mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                // Only the center marker is listed, and only for the
                                                // two restoration types; a null marker leaves the
                                                // list empty.
                                                if (m_Visualization.FrontalRidgeLineCenter != null) rs.Add(m_Visualization.FrontalRidgeLineCenter);                                                
                                            }
                                            return rs;
                                        },
                                        RemoveData = RemoveFrontalRidgeLineCenterData,
                                    }
                                    
                },
                {tabLabialSurfacesLimitLowerJaw,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabLabialSurfacesLimitLowerJaw",
                                        ImageName = "ProstheticModelAnalysis_LabialSurfacesLimitLowerJaw",
                                        TabItem = tabLabialSurfacesLimitLowerJaw,                                        
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Only RestorationLowerJaw requires the lower labial
                                            // limit plane to be valid. Its prerequisites are the
                                            // occlusal plane, the lower median plane and the
                                            // frontal ridge line center, so for that type this
                                            // step follows the frontal ridge step.
                                            if (mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                return true; // Do not block next page
                                            }
                                            return m_Data.LabialSurfacesLimitLowerJaw.GetValueOrDefault(CPlane.NaN).IsValid;
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> {tabOcclusalPlane, tabRapheMedianPlaneLowerJaw, tabFrontalRidgeLineCenter} },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            // Lists the plane and its border only for the
                                            // lower-jaw restoration, skipping any that are null.
                                            List<ViewerObject> rs = [];
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                if (m_Visualization.LabialSurfaceLimitLower != null) rs.Add(m_Visualization.LabialSurfaceLimitLower);
                                                if (m_Visualization.LabialSurfacesLimitLowerJawBorder != null) rs.Add(m_Visualization.LabialSurfacesLimitLowerJawBorder);
                                            }
                                            return rs;
                                        },
                                    }                                        
                        },
                {
                    tabAlveolarRidgeLine,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabAlveolarRidgeLine",
                                        ImageName = "ProstheticModelAnalysis_AlveolarRidgeLine",
                                        TabItem = tabAlveolarRidgeLine,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Both restoration types check AlveolarRidgeLineLower:
                                            // the line must exist and hold at least one control
                                            // point, so a line with zero points fails.
                                            // RestorationUpperJaw reads the same lower-jaw line,
                                            // and the two types have identical RequiredSteps
                                            // lists.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw || mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                return m_Data.AlveolarRidgeLineLower != null && m_Data.AlveolarRidgeLineLower.ControlPointCount > 0;
                                            }
                                            return true; // Do not block next page
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> {tabOcclusalPlane, tabFirstPremolarPosition_Lower, tabTuberculumAlveolareMandibulae, tabFrontalRidgeLineCenter} },
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw, new List<TabItem> {tabOcclusalPlane, tabFirstPremolarPosition_Lower, tabTuberculumAlveolareMandibulae, tabFrontalRidgeLineCenter} },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            List<ViewerObject> rs = [];
                                            // The line is taken from m_Data and cast to
                                            // ViewerObject; it is listed for both restoration
                                            // types. RemoveAlveolarRidgeLineData is attached to
                                            // this step as RemoveData.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw || mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                if (m_Data.AlveolarRidgeLineLower != null) rs.Add((ViewerObject)m_Data.AlveolarRidgeLineLower);
                                            }
                                            return rs;
                                        },
                                        RemoveData = RemoveAlveolarRidgeLineData,
                                    }                                            
                                    
                        },
                {
                    tabMolarPoints,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabMolarPoints",
                                        ImageName = "ProstheticModelAnalysis_MolarPoints",
                                        TabItem = tabMolarPoints,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Both restoration types require the lower left and
                                            // lower right molar points. SingleArch passes here;
                                            // its molar points are checked by
                                            // tabMolarPointsSingleArch instead.
                                            if (mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw && mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw)
                                            {
                                                return true; // Do not block next page
                                            }
                                            return m_Data.MolarPointLowerLeft.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false &&
                                            m_Data.MolarPointLowerRight.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> { tabOcclusalPlane, tabRapheMedianPlaneLowerJaw, tabAlveolarRidgeLine} },
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw, new List<TabItem> { tabOcclusalPlane, tabRapheMedianPlaneUpperJaw, tabAlveolarRidgeLine } },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            // RequiredSteps before this function differ only in
                                            // the raphe tab, lower median plane for
                                            // RestorationLowerJaw and upper for
                                            // RestorationUpperJaw, next to the occlusal plane and
                                            // the alveolar ridge line. RemoveMolarPointsData is
                                            // this step's RemoveData.
                                            List<ViewerObject> rs = [];
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationUpperJaw || mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                if (m_Visualization.MolarPointLowerLeft != null) rs.Add(m_Visualization.MolarPointLowerLeft);
                                                if (m_Visualization.MolarPointLowerRight != null) rs.Add(m_Visualization.MolarPointLowerRight);
                                                // The helper lines form a collection and are
                                                // appended after the two points, so the list order
                                                // is left point, right point, then every helper
                                                // line.
                                                if (m_Visualization.MolarPointHelperlines != null) rs.AddRange(m_Visualization.MolarPointHelperlines);
                                            }
                                            return rs;
                                        },
                                        RemoveData = RemoveMolarPointsData,
                                    }
                                              
                        },
                {
                    tabStopLine,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabStopLine",
                                        ImageName = "ProstheticModelAnalysis_StopLine",
                                        TabItem = tabStopLine,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Only the lower-jaw restoration requires both stop
                                            // line points. Its prerequisites run through the
                                            // occlusal plane, the lower median plane, the alveolar
                                            // ridge line and the molar points, so the stop line
                                            // depends on the whole lower chain before it.
                                            if (mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                return true; // Do not block next page
                                            }
                                            return m_Data.StopLineLeft.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false &&
                                            m_Data.StopLineRight.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> {tabOcclusalPlane, tabRapheMedianPlaneLowerJaw, tabAlveolarRidgeLine, tabMolarPoints } },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            List<ViewerObject> rs = [];
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                if (m_Visualization.StopLineLeft != null) rs.Add(m_Visualization.StopLineLeft);
                                                if (m_Visualization.StopLineRight != null) rs.Add(m_Visualization.StopLineRight);
                                                // Like the molar step, the helper lines come after
                                                // the left and right markers as one AddRange, and a
                                                // null collection adds nothing.
                                                if (m_Visualization.StopLineHelperlines != null) rs.AddRange(m_Visualization.StopLineHelperlines);
                                            }
                                            return rs;
                                        },
                                    }
                        },
                {
                    tabTransferMolarPointsToUpperJaw,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabTransferMolarPointsToUpperJaw",
                                        ImageName = "ProstheticModelAnalysis_TransferMolarPointsToUpperJaw",
                                        TabItem = tabTransferMolarPointsToUpperJaw,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Only the lower-jaw restoration requires the upper
                                            // molar points. These are the same m_Data fields that
                                            // tabMolarPointsSingleArch checks for SingleArch with
                                            // the flag true, so both predicates read the same
                                            // data.
                                            if (mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                return true; // Do not block next page
                                            }
                                            return m_Data.MolarPointUpperLeft.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false &&
                                            m_Data.MolarPointUpperRight.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> {tabOcclusalPlane, tabPapillaIncisiva, tabTuber, tabFirstRugaLateral,tabMolarPoints} },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            // RequiredSteps before this function make the transfer
                                            // step depend, for RestorationLowerJaw, on the
                                            // occlusal plane, papilla incisiva, tuber, first ruga
                                            // lateral and molar point tabs.
                                            List<ViewerObject> rs = [];
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                if (m_Visualization.MolarPointUpperLeft != null) rs.Add(m_Visualization.MolarPointUpperLeft);
                                                if (m_Visualization.MolarPointUpperRight != null) rs.Add(m_Visualization.MolarPointUpperRight);
                                                // Besides the two upper molar markers, the list
                                                // holds m_Data.AlveolarRidgeLineUpper cast to
                                                // ViewerObject. This object comes from m_Data rather
                                                // than m_Visualization, and the accept rule does not
                                                // check it.
                                                if (m_Data.AlveolarRidgeLineUpper != null) rs.Add((ViewerObject)m_Data.AlveolarRidgeLineUpper);
                                            }
                                            return rs;
                                        },
                                    }
                        },
                {
                    tabCorrectionAreasUpperJaw,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabCorrectionAreasUpperJaw",
                                        ImageName = "ProstheticModelAnalysis_CorrectionAreasUpperJaw",
                                        TabItem = tabCorrectionAreasUpperJaw,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Only the lower-jaw restoration requires the upper
                                            // correction areas; SingleArch and RestorationUpperJaw
                                            // pass without them.
                                            if (mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                return true; // Do not block next page
                                            }
                                            // All six planes must be valid: inner correction,
                                            // outer correction and basic static, each on left and
                                            // right. A null plane becomes CPlane.NaN before
                                            // IsValid is read, and the && chain stops at the first
                                            // invalid plane.
                                            return m_Data.InnerCorrectionUpperLeft.GetValueOrDefault(CPlane.NaN).IsValid &&
                                            m_Data.InnerCorrectionUpperRight.GetValueOrDefault(CPlane.NaN).IsValid &&
                                            m_Data.OuterCorrectionUpperLeft.GetValueOrDefault(CPlane.NaN).IsValid &&
                                            m_Data.OuterCorrectionUpperRight.GetValueOrDefault(CPlane.NaN).IsValid &&
                                            m_Data.BasicStaticUpperLeft.GetValueOrDefault(CPlane.NaN).IsValid &&
                                            m_Data.BasicStaticUpperRight.GetValueOrDefault(CPlane.NaN).IsValid;
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> {tabOcclusalPlane, tabTuber, tabFirstPremolarPosition_Upper, tabRaphePterygomandibularis, tabTransferMolarPointsToUpperJaw} },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            // RequiredSteps before this function name, for
                                            // RestorationLowerJaw, the occlusal plane, tuber,
                                            // upper premolar, raphe pterygomandibularis and molar
                                            // transfer tabs.
                                            List<ViewerObject> rs = [];
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                // Each visualization member here is a collection;
                                                // every element is added one by one, so one
                                                // correction area can contribute several objects,
                                                // and a null member contributes none. The list order
                                                // follows the lines: inner, outer, then basic
                                                // static, left before right.
                                                if (m_Visualization.InnerCorrectionUpperLeft != null) { foreach (var x in m_Visualization.InnerCorrectionUpperLeft) rs.Add(x); }
                                                if (m_Visualization.InnerCorrectionUpperRight != null) { foreach (var x in m_Visualization.InnerCorrectionUpperRight) rs.Add(x); }
                                                if (m_Visualization.OuterCorrectionUpperLeft != null) { foreach (var x in m_Visualization.OuterCorrectionUpperLeft) rs.Add(x); }
                                                if (m_Visualization.OuterCorrectionUpperRight != null) { foreach (var x in m_Visualization.OuterCorrectionUpperRight) rs.Add(x); }
                                                if (m_Visualization.BasicStaticUpperLeft != null) { foreach (var x in m_Visualization.BasicStaticUpperLeft) rs.Add(x); }
                                                if (m_Visualization.BasicStaticUpperRight != null) { foreach (var x in m_Visualization.BasicStaticUpperRight) rs.Add(x); }
                                            }
                                            return rs;
                                        },
                                    }
                        },
                {
                    tabCorrectionAreasLowerJaw,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabCorrectionAreasLowerJaw",
                                        ImageName = "ProstheticModelAnalysis_CorrectionAreasLowerJaw",
                                        TabItem = tabCorrectionAreasLowerJaw,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // The lower correction areas mirror the upper step:
                                            // only the lower-jaw restoration imposes a condition,
                                            // and that condition is six valid planes.
                                            if (mt != ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                return true; // Do not block next page
                                            }
                                            // Inner correction, outer correction and basic static
                                            // planes on both lower sides must all be valid; a null
                                            // plane becomes CPlane.NaN first, and the first
                                            // invalid plane ends the chain.
                                            return m_Data.InnerCorrectionLowerLeft.GetValueOrDefault(CPlane.NaN).IsValid &&
                                            m_Data.InnerCorrectionLowerRight.GetValueOrDefault(CPlane.NaN).IsValid &&
                                            m_Data.OuterCorrectionLowerLeft.GetValueOrDefault(CPlane.NaN).IsValid &&
                                            m_Data.OuterCorrectionLowerRight.GetValueOrDefault(CPlane.NaN).IsValid &&
                                            m_Data.BasicStaticLowerLeft.GetValueOrDefault(CPlane.NaN).IsValid &&
                                            m_Data.BasicStaticLowerRight.GetValueOrDefault(CPlane.NaN).IsValid;
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> {tabOcclusalPlane, tabFirstPremolarPosition_Lower, tabTuberculumAlveolareMandibulae , tabMolarPoints} },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            // RequiredSteps before this function name, for
                                            // RestorationLowerJaw, the occlusal plane, lower
                                            // premolar, tuberculum alveolare mandibulae and molar
                                            // point tabs.
                                            List<ViewerObject> rs = [];
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                // As in the upper step, each non-null collection is
                                                // enumerated and every element added, in the order
                                                // inner, outer, basic static, left before right.
                                                if (m_Visualization.InnerCorrectionLowerLeft != null) { foreach (var x in m_Visualization.InnerCorrectionLowerLeft) rs.Add(x); }
                                                if (m_Visualization.InnerCorrectionLowerRight != null) { foreach (var x in m_Visualization.InnerCorrectionLowerRight) rs.Add(x); }
                                                if (m_Visualization.OuterCorrectionLowerLeft != null) { foreach (var x in m_Visualization.OuterCorrectionLowerLeft) rs.Add(x); }
                                                if (m_Visualization.OuterCorrectionLowerRight != null) { foreach (var x in m_Visualization.OuterCorrectionLowerRight) rs.Add(x); }
                                                if (m_Visualization.BasicStaticLowerLeft != null) { foreach (var x in m_Visualization.BasicStaticLowerLeft) rs.Add(x); }
                                                if (m_Visualization.BasicStaticLowerRight != null) { foreach (var x in m_Visualization.BasicStaticLowerRight) rs.Add(x); }
                                            }
                                            return rs;
                                        },
                                    }
                        },
                {
                    tabFinalSetupLines,   new AnalysisStep(Mode)
                                                {
                                        Name = "ProstheticModelAnalysis.tabFinalSetupLines",
                                        ImageName = "ProstheticModelAnalysis_FinalSetupLines",
                                        TabItem = tabFinalSetupLines,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // Only the lower-jaw restoration needs all four final
                                            // setup lines, lower and upper on both sides, each
                                            // held as a plane; a null one becomes CPlane.NaN and
                                            // fails IsValid.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                return m_Data.FinalSetupLineLowerLeft.GetValueOrDefault(CPlane.NaN).IsValid &&
                                                m_Data.FinalSetupLineLowerRight.GetValueOrDefault(CPlane.NaN).IsValid &&
                                                m_Data.FinalSetupLineUpperLeft.GetValueOrDefault(CPlane.NaN).IsValid &&
                                                m_Data.FinalSetupLineUpperRight.GetValueOrDefault(CPlane.NaN).IsValid;
                                            }
                                            return true; // Do not block next page
                                        },
                                        RequiredSteps = new Dictionary <ProstheticModelAnalysisData.ModelAnalyseType, List <TabItem>> {
                                            { ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw, new List<TabItem> {tabOcclusalPlane, tabRapheMedianPlaneUpperJaw, tabFirstPremolarPosition_Lower, tabTuberculumAlveolareMandibulae, tabRapheMedianPlaneLowerJaw, tabCorrectionAreasUpperJaw, tabCorrectionAreasLowerJaw} },
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            // RequiredSteps before this function give the longest
                                            // prerequisite list in the table: seven tabs, among
                                            // them both raphe median planes and both correction
                                            // area steps, so this step comes after both jaws'
                                            // corrections.
                                            List<ViewerObject> rs = [];
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.RestorationLowerJaw)
                                            {
                                                // Each final setup line is a collection added whole
                                                // with AddRange, in the order lower left, lower
                                                // right, upper left, upper right; a null collection
                                                // is skipped.
                                                if (m_Visualization.FinalSetupLineLowerLeft != null) rs.AddRange(m_Visualization.FinalSetupLineLowerLeft);
                                                if (m_Visualization.FinalSetupLineLowerRight != null) rs.AddRange(m_Visualization.FinalSetupLineLowerRight);
                                                if (m_Visualization.FinalSetupLineUpperLeft != null) rs.AddRange(m_Visualization.FinalSetupLineUpperLeft);
                                                if (m_Visualization.FinalSetupLineUpperRight != null) rs.AddRange(m_Visualization.FinalSetupLineUpperRight);
                                            }
                                            return rs;
                                        },
                                    }
                                                
                        },
                {
                    tabMolarPointsSingleArch,   new AnalysisStep(Mode)
                                    {
                                        Name = "ProstheticModelAnalysis.tabMolarPointsSingleArch",
                                        ImageName = "ProstheticModelAnalysis_MolarPointsSingleArch",
                                        TabItem = tabMolarPointsSingleArch,
                                        AllowAcceptModelAnalysis = mt =>
                                        {
                                            // The flag picks which molar pair SingleArch must
                                            // supply: true requires the upper left and right
                                            // points, false or null the lower ones. The
                                            // restoration types pass here, because tabMolarPoints
                                            // and tabTransferMolarPointsToUpperJaw check their
                                            // molar points.
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch)
                                            {
                                                if (m_processor.ApplicapleTeethAreLowerOrUpper ?? false)
                                                {
                                                    // Example: flag true, upper left set and upper right
                                                    // null gives false; the lower molar points play no
                                                    // part in this branch.
                                                    return m_Data.MolarPointUpperLeft.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false &&
                                                    m_Data.MolarPointUpperRight.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                                }
                                                return m_Data.MolarPointLowerLeft.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false &&
                                                    m_Data.MolarPointLowerRight.GetValueOrDefault(Vec3.NaN).isNaN_Or_Infinity == false;
                                            }
                                            return true; // Do not block next page
                                        },
                                        GetCorrespondingViewerObjects = (mt) =>
                                        {
                                            // This tab lists objects only for SingleArch, and the
                                            // list holds just one of the two pairs, never both.
                                            List<ViewerObject> rs = [];
                                            if (mt == ProstheticModelAnalysisData.ModelAnalyseType.SingleArch)
                                            {
                                                // The same flag that chose the required pair in the
                                                // accept rule picks which pair of markers is listed,
                                                // so the list follows the predicate; null markers
                                                // are skipped.
                                                if (m_processor.ApplicapleTeethAreLowerOrUpper ?? false)
                                                {
                                                    if (m_Visualization.MolarPointUpperLeft != null) rs.Add(m_Visualization.MolarPointUpperLeft);
                                                    if (m_Visualization.MolarPointUpperRight != null) rs.Add(m_Visualization.MolarPointUpperRight);
                                                }
                                                else
                                                {
                                                    if (m_Visualization.MolarPointLowerLeft != null) rs.Add(m_Visualization.MolarPointLowerLeft);
                                                    if (m_Visualization.MolarPointLowerRight != null) rs.Add(m_Visualization.MolarPointLowerRight);
                                                }
                                            }
                                            return rs;
                                        },
                                    }
                },
            };
    }
}
