/*
 * Manages the spline curve drawn on a bar split denture design model. It checks whether a design
 * is possible, builds the model, creates or restores the curve with its display settings, limits
 * which tooth parts the curve can be clicked onto, and finally keeps or discards the curve and
 * writes it to mesh metadata. CreateOrUpdateSpline first tries to restore the curve from candidate
 * parts' metadata, falls back to a new curve, and then calls SplineUpdateClickTargetObjects, which
 * picks one preferred part through GetPotentialClickTargetObjectsForSpline. The curve held in the
 * model's SplineCurve property is the state these methods share and replace.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface.BarSplitDenture;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalProcessors.Models.BarSplitDenture
{
    public class BarSplitDentureDesignService : IBarSplitDentureDesignService
    {
        #region members

        // Parameter:
        private static readonly int DesignSplineCurveType = 3;
        /// <summary>
        /// Minimum render-point arc length for a curve to survive
        /// SplineFinishAndCloseOrDestroyUnfinishedCurve; a curve of 3.0 or less is disposed.
        /// </summary>
        private static readonly double DesignSplineMinCurveLength = 3.0;
        #endregion

        #region public methods

        public BarSplitDentureDesignService()
        {

        }
        /// <summary>
        /// Returns true when at least one tooth passes the helper check; a null or empty sequence
        /// gives false.
        /// </summary>
        public bool DesignCouldBePossible(IEnumerable<Tooth> teeth)
        {
            if (teeth == null)
            {
                return false;
            }
            return teeth.Any(t => BarDesignHelper.SplitBarDesignCurveDrawingCouldBePossibleWithCurrentParts(t));
        }

        /// <summary>
        /// Creates a DesignModel from teeth.
        /// </summary>
        public IBarSplitDentureDesignModel CreateDesignModel(IEnumerable<Tooth> teeth)
        {
            return new BarSplitDentureDesignModel(teeth);
        }

        /// <summary>
        /// When the flag is false, only one part per tooth from the curve input collection is
        /// taken; when true, all such parts are taken. Both lists keep only non-null parts with
        /// triangles and remove duplicates. Jaw bone and tooth parts are then appended without the
        /// triangle filter.
        /// </summary>
        public List<ToothPart> GetSplineMeshMetaDataCandidates(IBarSplitDentureDesignModel m, bool forStoringNewCurveToMakeSureItIsInAllRelevantParts)
        {
            // also make sure any-one (the first) of the teeth element contains the spline curve in its meshmetadata, we do not load it from there if it is not available in firstelement
            // - because when changed the content is only updated in the one element
            // - we have a special handling for the gingivas
            List<ToothPart> l = (!forStoringNewCurveToMakeSureItIsInAllRelevantParts) ? m.Teeth.Select(x => x.GetPartByType(ToothPartTypeCollection.SplitDentureInputPartsForCurve)).Where(x => x != null && x.TriangleCount > 0).Distinct().ToList() : m.Teeth.SelectMany(x => x.GetAllPartsByType(ToothPartTypeCollection.SplitDentureInputPartsForCurve)).Where(x => x != null && x.TriangleCount > 0).Distinct().ToList();
            foreach (Tooth t in m.Teeth)
            {
                if (t.GetPartByType(ToothPartType.LowerJawBone) is ToothPart tpm && !l.Contains(tpm))
                    l.Add(tpm);
                if (t.GetPartByType(ToothPartType.UpperJawBone) is ToothPart tpmu && !l.Contains(tpmu))
                    l.Add(tpmu);
                if (t.GetPartByType(ToothPartType.Tooth) is ToothPart tpt && !l.Contains(tpt))
                    l.Add(tpt);
                if (t.GetPartByType(ToothPartType.VirtualGingivaMergedWithWaxup) is ToothPart tpw && !l.Contains(tpw))
                    l.Insert(0, tpw);
            }
            return l;
        }

        /// <summary>
        /// Create caller-owned viewer element
        /// </summary>
        public void CreateOrUpdateSpline(IScene scene, IBarSplitDentureDesignModel m, bool makeVisible, bool setActive, bool allowLoadFromMeshMetaData)
        {                
            if (m == null)
                return;

            SplineCurveDrawingInterface sci = m.SplineCurve;
            bool wasRestored = false;
            // The curve is only rebuilt when it is missing or disposed; a live curve keeps its
            // settings, and only its click targets and state are refreshed below.
            if (sci == null || sci.IsDisposedViewerObject)
            {                
                sci = null;

                // restore from Meshmetadata:
                List<ToothPart> cl = GetSplineMeshMetaDataCandidates(m, false);
                if (allowLoadFromMeshMetaData && cl?.Count > 0)
                {
                    // The first candidate that yields a curve wins. An exception on one part is
                    // reported and the loop moves on to the next part.
                    foreach (ToothPart tp in cl)
                    {
                        try
                        {
                            sci = SplineCurveDrawingInterface.RestoreSplineCurveFromMeshMetaData(tp, "BarSplitDentureDesignSplineCurve", false);
                            if (sci != null)
                            {
                                wasRestored = true;
                                break;
                            }                            
                        }
                        catch (Exception e)
                        {
                            ErrorReporting.HandleException(new Exception("BarSplitDentureRestoreSplineCurveFromMeshMetaData", e), true);
                        }
                    }
                }
                if (sci == null)
                {
                    // The scene is cast with 'as', so a scene that is not a Scene is passed as
                    // null.
                    sci = new SplineCurveDrawingInterface((scene as Scene), true, false, DesignSplineCurveType);
                }
                m.SplineCurve = sci;
                sci.SerializationDisabled = true; // scene must not serialize this element!
                sci.ControlPointRadius = 0.2;
                sci.ControlPointRadiusNearMouse = 0.25;
                // Line and error segments share one color.
                sci.ColorOfLine = sci.ColorOfErrors = Config.ColorParams.GetColor("BiteSplintMargin");
                sci.ColorOfControlPoints = Config.ColorParams.GetColor("BiteSplintMarginControlPoints");
                sci.IgnoreMouseEventsOnHiddenControlPoints = true;
                sci.RecomputeRenderPoints();
            }

            // Click targets are refreshed on every call. A restored curve computes its render
            // points a second time only when at least one target exists.
            List<ToothPart> lmh = SplineUpdateClickTargetObjects(m);
            if (wasRestored && lmh?.Count > 0)
            {
                sci.RecomputeRenderPoints();
            }
            sci.IsAddedToViewer = true;
            sci.Visible = makeVisible;
            sci.IsActive = setActive;
            // Control points are shown only while the curve is active.
            sci.HideControlPoints = !setActive;
        }

        /// <summary>
        /// Three-way result: false for a null part, null for non-waxup types or when nothing
        /// decides. A metadata value of 0 gives false and 2 gives true. A missing value or -1 falls
        /// through: false if the waxup processor never ran or a bottoms count of zero or more is
        /// stored, otherwise null.
        /// </summary>
        public bool? WaxupWasAlreadyAdaptedToWaxupBottom(ToothPart tp)
        {
            if (tp == null)
            {
                return false;
            }
            if (tp.PartType != ToothPartType.Waxup && tp.PartType != ToothPartType.WaxupBase)
            {
                return null;
            }
            // Check if waxup was already adapted by looking at the meta-data keys
            int? wasAdapted = tp.GetMeshData_Int("CreateWaxupDidRunInModeForWaxupBottoms");
            if (wasAdapted != null && wasAdapted.Value >= 0)
            {
                return wasAdapted.Value > 0;
            }
            if (!tp.GetProcessorsUsed("DentalProcessors.WaxUpProcessor"))
            {
                return false;
            }
            if (tp.GetMeshData_Int("CreateWaxupOnBottomsCount") != null && tp.GetMeshData_Int("CreateWaxupOnBottomsCount").Value >= 0)
            {
                return false;
            }
            return null;
        }

        /// <summary>
        /// Picks a single click target by priority: WaxupMerged, WaxupBaseMerged, a merged
        /// HullWithPonticAndMargin, then WaxupBase and Waxup not yet adapted, any
        /// HullWithPonticAndMargin, WaxupBottom, WaxupBase, Waxup. If none matches, the whole
        /// filtered list is returned. For example, a list with an unadapted WaxupBase and an
        /// unmerged hull yields just the WaxupBase.
        /// </summary>
        public List<ToothPart> GetPotentialClickTargetObjectsForSpline(IBarSplitDentureDesignModel m)
        {
            if (m == null)
                return new List<ToothPart>();

            List<ToothPart> l = m.Teeth.SelectMany(x => x.GetPartsOfTypes(ToothPartTypeCollection.SplitDentureInputPartsForCurve))
                    .Where(x => x != null && x.TriangleCount > 0).Distinct().ToList();            

            ToothPart p = null;            
            if (p == null)
            {
                p = l.FirstOrDefault(x => x.PartType == ToothPartType.WaxupMerged);
            }
            if (p == null)
            {
                p = l.FirstOrDefault(x => x.PartType == ToothPartType.WaxupBaseMerged);
            }
            if (p == null)
            {
                p = l.FirstOrDefault(x => x.PartType == ToothPartType.HullWithPonticAndMargin
                     && (x.GetProcessorsUsed("DentalProcessors.MergePartsToWaxupProcessor") || x.GetMeshData_Int("VirtualGingivaMergeToWaxupSetCAMFlagDone").GetValueOrDefault(0) > 0)
                    );
            }           
            if (p == null)
            {
                // A null adaptation result counts as not adapted here.
                p = l.FirstOrDefault(x => (x.PartType == ToothPartType.WaxupBase && !WaxupWasAlreadyAdaptedToWaxupBottom(x).GetValueOrDefault(false) // first look for WaxupBase that do not have WaxupBottom already
                                        )
                     );
            }
            if (p == null)
            {
                p = l.FirstOrDefault(x => (x.PartType == ToothPartType.Waxup && !WaxupWasAlreadyAdaptedToWaxupBottom(x).GetValueOrDefault(false) // then look for Waxup that do not have WaxupBottom already
                    )
                 );
            }
            if (p == null)
            {
                p = l.FirstOrDefault(x => x.PartType == ToothPartType.HullWithPonticAndMargin);
            }
            if (p == null)
            {
                p = l.FirstOrDefault(x => x.PartType == ToothPartType.WaxupBottom);
            }
            if (p == null)
            {
                p = l.FirstOrDefault(x => x.PartType == ToothPartType.WaxupBase);
            }
            if (p == null)
            {
                p = l.FirstOrDefault(x => x.PartType == ToothPartType.Waxup);
            }
            if (p != null)
            {
                l = new List<ToothPart>() { p };
            }
            return l;
        }

        /// <summary>
        /// Sets the SplineCurve objects array to the preferred objects. Changes visibility of ToothParts! - and adds the preferred ones with 'Visible' state
        /// </summary>
        public List<ToothPart> SplineUpdateClickTargetObjects(IBarSplitDentureDesignModel m)
        {
            if (m == null)
                return new List<ToothPart>();

            SplineCurveDrawingInterface sci = m.SplineCurve;
            if (sci == null || sci.IsDisposedViewerObject)
            {
                return new List<ToothPart>();
            }            
            List<ToothPart> l = GetPotentialClickTargetObjectsForSpline(m);

            // Replaces the curve's click targets; an empty list is passed on too.
            sci.SetCurrentClickTargetObjects(l.ToList<ViewerObject>()); // Restrict access to only the chosen jaw parts on start
            if (l.Count > 0)
            {
                // Only the target with the most triangles is made visible; the other parts'
                // visibility is left as it is.
                ToothPart tp = l.MaxBy(x => x.TriangleCount);
                if (tp != null)
                {
                    tp.Visible = true;
                }
            }
            return l;
        }

        /// <summary>
        /// Keeps the curve only when it is not disposed, has more than two control points, an arc
        /// length above 3.0, and is either closed or force-closed. For example, three control
        /// points with an arc length of 2.5 lead to disposal. Returns true only when the curve is
        /// kept.
        /// </summary>
        public bool SplineFinishAndCloseOrDestroyUnfinishedCurve(IBarSplitDentureDesignModel m, bool forceCloseLongerCurves, bool saveToMeshMetaData)
        {
            // useful to call if a new curve was interactively edited
            if (m == null)
                return false;

            SplineCurveDrawingInterface sci = m.SplineCurve;
            if (sci == null)
                return false;
            
            if (!sci.IsDisposedViewerObject && sci.ControlPointCount > 2 && sci.GetRenderPointArcLength() > DesignSplineMinCurveLength && (sci.ClosedSpline || forceCloseLongerCurves))
            {
                if (forceCloseLongerCurves)
                {
                    sci.ClosedSpline = true;
                }

                if (saveToMeshMetaData)
                {
                    SplineCurveSaveToMetaData(m);
                }
                return true;
            }
            // Any curve that fails the checks, including an already disposed one, is disposed and
            // removed from the model, so a later CreateOrUpdateSpline builds or restores a new
            // one.
            sci.Dispose();
            m.SplineCurve = null;
            // discard curve
            return false;
        }

        /// <summary>
        /// Returns list of ToothParts that are both: SplitDentureInputPartsForCurve and not null and TriangleCount>0 of first tooth in Teeth- the first one is the preferred ToothPart to write it to
        /// </summary>
        public List<ToothPart> SplineCurveSaveToMetaData(IBarSplitDentureDesignModel m)
        {
            // The model itself is not null-checked here. Returns null when there is no live curve;
            // otherwise the curve is written to every candidate part and the candidate list is
            // returned.
            SplineCurveDrawingInterface sci = m.SplineCurve;
            if (sci == null || sci.IsDisposedViewerObject)
            {
                return null;
            }

            List<ToothPart> cl = GetSplineMeshMetaDataCandidates(m, true);
            if (cl?.Count > 0)
            {
                foreach (ToothPart tp in cl)
                {
                    SplineCurveSaveToMetaData(m, tp);
                }
            }
            return cl;
        }
        /// <summary>
        /// Writes the curve to one part, doing nothing when the curve or the part is missing or
        /// disposed. Store errors are reported rather than thrown, so a caller looping over parts
        /// carries on.
        /// </summary>
        public void SplineCurveSaveToMetaData(IBarSplitDentureDesignModel m, ToothPart tp)
        {
            SplineCurveDrawingInterface sci = m.SplineCurve;
            if (sci == null || sci.IsDisposedViewerObject)
            {                
                return;
            }
            if (tp == null || tp.IsDisposedViewerObject)
            {
                return;
            }     
            try
            {
                // The key must match the one used in CreateOrUpdateSpline, or the stored curve is
                // never found on restore.
                sci.StoreSplineCurveToMeshMetaData(tp, "BarSplitDentureDesignSplineCurve");
            }
            catch (Exception e)
            {
                ErrorReporting.HandleException(new Exception("BarSplitDentureStoreSplineCurveToMeshMetaData", e), true);
            }
        }                
        #endregion
    }
}
