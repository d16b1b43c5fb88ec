/*
 * Repairs tooth-part data in place. It fills occlusal and mesial axes that are NaN or infinite,
 * attaches segmented or ortho gingiva parts to same-side teeth whose parts overlap them, and
 * recomputes cervical border labels from a gingiva mesh. UpdateCervicalBorderByGingiva runs the
 * gingiva assignment first, so the per-tooth gingiva lookup can find meshes attached in that step.
 * The class has no fields: all state lives in the jaw, teeth and parts passed in. Progress and
 * failures are reported as session events, and cervical results come back as one result code per
 * part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalProcessors;

namespace DentalProcessorControls.MidasProcessorControl.Services;

/// <summary>
/// Stateless service for jaw and tooth sanitization operations.
/// </summary>
class SanitizationService
{
    /// <summary>
    /// Estimates missing axes for tooth parts when not already set.
    /// If an axis is NaN/Infinity, it is replaced by the corresponding axis from another part of the same tooth,
    /// or, in the mesial-axis case, re-estimated from geometry.
    /// </summary>
    public void EstimateAxesIfNotSet(Jaw jaw, IReadOnlyList<ToothPart> toothParts)
    {
        // A null jaw throws even when the part list is also null, because this check comes first.
        // A null list alone just returns.
        if (jaw == null)
            throw new ArgumentNullException(nameof(jaw));

        if (toothParts == null)
            return;

        // Only the mesial fallback uses the estimator, so init(jaw) must run before the loop that
        // can reach getMesialEstimateForTooth.
        MesialAxisEstimator mesialAxisEstimator = new MesialAxisEstimator();

        void SetOcclusal(ToothPart toothPart)
        {
            if (!toothPart.AxisOcclusal.isNaN_Or_Infinity)
                return;

            // The first part of the same tooth with a finite axis wins, in part order. The part
            // itself is skipped because its axis is not finite. If no part qualifies, the axis
            // stays non-finite and nothing is logged.
            ToothPart partWithOcclusalAxis = toothPart.Tooth.Parts
                .FirstOrDefault(part => !part.AxisOcclusal.isNaN_Or_Infinity);

            if (partWithOcclusalAxis == null)
                return;

            toothPart.AxisOcclusal = partWithOcclusalAxis.AxisOcclusal;
            ErrorReporting.AddSessionEvent(
                $"Warning.MidasProcessorControl.Services.SanitizationService.EstimatedOcclusalAxis(" +
                $"Tooth={toothPart.Tooth.ToothNumber}, ToothPartType={toothPart.PartType})");
        }

        void SetMesial(ToothPart toothPart)
        {
            if (!toothPart.AxisMesial.isNaN_Or_Infinity)
                return;

            // Unlike the occlusal case, the warning is logged before the search, so it also
            // appears when the geometric estimate is used.
            ErrorReporting.AddSessionEvent(
                $"Warning.MidasProcessorControl.Services.SanitizationService.EstimatedMesialAxis(" +
                $"Tooth={toothPart.Tooth.ToothNumber}, ToothPartType={toothPart.PartType})");

            ToothPart partWithMesialAxis = toothPart.Tooth.Parts
                .FirstOrDefault(part => !part.AxisMesial.isNaN_Or_Infinity);

            if (partWithMesialAxis != null)
            {
                toothPart.AxisMesial = partWithMesialAxis.AxisMesial;
                return;
            }

            // With no usable axis anywhere on the tooth, the estimator derives one from the
            // tooth's geometry in the jaw.
            toothPart.AxisMesial = mesialAxisEstimator.getMesialEstimateForTooth(toothPart.Tooth);
        }

        mesialAxisEstimator.init(jaw);
        foreach (ToothPart toothPart in toothParts)
        {
            SetOcclusal(toothPart);
            SetMesial(toothPart);
        }
    }

    public void EnsureThatAllSegmentedAndOrthoGingivaPartsAreAssignedToAllToothInTheJaw(IJaw jaw, IEnumerable<ToothPart> toothParts)
    {
        if (toothParts == null)
            return;

        foreach (ToothPart tpGingiva in jaw.AllPartsOfTypes(ToothPartTypeCollection.GingivasSegmentedOrOrthoPlanSegmentedOrGingivaDesign))
        {
            // A gingiva whose side cannot be determined is skipped, because same-side teeth cannot
            // be chosen without it.
            bool? isUpper = tpGingiva.IsUpper;
            if (isUpper == null)
                continue;

            // The gingiva must already belong to a tooth with a segmented or ortho-planned part.
            // That tooth's occlusal axis is the projection axis for every box comparison below.
            Tooth? segmentedTooth = tpGingiva.Teeth.FirstOrDefault(t => t.GetPartByType(ToothPartTypeCollection.SegmentedToothPartTypesIncludingOrthoPlannedTooth) != null);
            if (segmentedTooth == null)
                continue;

            foreach (Tooth t in jaw.TeethOfSameJaw((bool)isUpper))
            {
                if (t.IsPart(tpGingiva))
                    continue;

                // The gingiva is attached to tooth t when any listed part of t overlaps it. A
                // part's box is enlarged by a factor of 1.1 before testing, so a box 10 units wide
                // counts as 11, and near misses still match.
                if (toothParts.Any(x =>
                {
                    if (x.Tooth == t)
                    {
                        OBox3 gingivaBox = tpGingiva.GetBoundingBoxO_XY(segmentedTooth.AxisOcclusal);
                        return gingivaBox.Intersect(x.GetBoundingBoxO_XY(segmentedTooth.AxisOcclusal).GetScaled(1.1));
                    }

                    return false;
                }))
                {
                    ErrorReporting.AddSessionEvent($"EnsureThatAllSegmentedAndOrthoGingivaPartsAreAssignedToAllToothInTheJawAddingGingivaToTooth(Tooth={t.ToothNumber}, Gingiva={tpGingiva.Name})");
                    t.AddPart(tpGingiva);
                }
            }
        }
    }

    /// <summary>
    /// Updates the cervical border for the tooth parts using the corresponding gingiva mesh.
    /// </summary>
    public Dictionary<ToothPart, RetVal> UpdateCervicalBorderByGingiva(IJaw jaw, IEnumerable<ToothPart> toothParts, ToothPartType? preferredGingivaType = null)
    {
        Dictionary<ToothPart, RetVal> result = new Dictionary<ToothPart, RetVal>();
        // Assignment runs first, so the lookup below can return a gingiva that was just attached
        // to this tooth.
        EnsureThatAllSegmentedAndOrthoGingivaPartsAreAssignedToAllToothInTheJaw(jaw, toothParts);

        foreach (ToothPart toothPart in toothParts)
        {
            ToothPart? gingivaMesh = GingivaMarginSpline.FindCorrespondingGingivaMeshForToothPartForGingivaLine(toothPart.Tooth, toothPart, null);

            // Prefer the explicitly requested gingiva type first.
            if (preferredGingivaType != null && preferredGingivaType.Value != ToothPartType.None)
            {
                ToothPart? planGingiva = toothPart.Tooth[preferredGingivaType.Value];
                if (planGingiva != null)
                    gingivaMesh = planGingiva;
            }

            if (gingivaMesh == null)
            {
                ErrorReporting.AddSessionEvent($"WarningUpdateCervicalBorderByGingivaFailed(Reason=NoGingivaMesh, ToothPart=\"{toothPart.Name}\")");
                result[toothPart] = RetVal.noGingivaFound;
                continue;
            }

            try
            {
                // Feature labels are backed up before any change, so a failed attempt can be
                // rolled back.
                using (FeatureLabelBackup cervicalBorderBackup = new FeatureLabelBackup(toothPart))
                {
                    // The initial value is a failure code, so with the setting off, only the
                    // mesh-intersection method below runs.
                    RetVal retVal = RetVal.noGingivaFound;
                    bool alwaysUseGingivaMesh = false;
                    if (ApplicationSettings.CloudBackendMidasUseSetGingivaMarginFeatureLabelByGingivaMeshIntersectionAlways)
                    {
                        alwaysUseGingivaMesh = true;
                        retVal = ToothSegmentationDotNet.MarkCervicalBorderFromGingiva(toothPart, gingivaMesh, toothPart.AxisOcclusal, toothPart.AxisMesial);
                    }

                    // With the setting on, a failed mark is rolled back and the intersection
                    // method is tried. Its result replaces the first one only when it succeeds.
                    // For example, if both fail, the first method's code is reported. With the
                    // setting off, the intersection result is always taken.
                    if (retVal != RetVal.Success)
                    {
                        if (alwaysUseGingivaMesh)
                        {
                            cervicalBorderBackup.Restore();
                            ErrorReporting.AddSessionEvent($"WarningUpdateCervicalBorderByGingivaFailedTryingWithSetGingivaMarginFeatureLabelByGingivaMeshIntersection(Reason={retVal.ToString()}, ToothPart=\"{toothPart.Name}\", FileName=\"{toothPart.FileName}\")");
                        }

                        RetVal retVal2 = GingivaMarginSpline.SetGingivaMarginFeatureLabelByGingivaMeshIntersection(toothPart.Tooth, toothPart, gingivaMesh, FeatureLabel.InnerCervicalFaceSplineAutomaticCervicalTrackingMode, FeatureLabel.OuterCervicalFaceSpline);
                        if ((retVal2 == RetVal.Success) || !alwaysUseGingivaMesh)
                            retVal = retVal2;
                    }

                    if (retVal == RetVal.Success)
                    {
                        // The complement of the InnerCervicalFaceSpline flag selects every other
                        // label. So only that label keeps its new value, and every other label the
                        // algorithms touched reverts.
                        cervicalBorderBackup.Restore(~(int)FeatureLabel.InnerCervicalFaceSpline);
                        cervicalBorderBackup.Clear();
                    }

                    if (retVal != RetVal.Success)
                    {
                        ErrorReporting.AddSessionEvent($"WarningUpdateCervicalBorderByGingivaFailed(Reason={retVal.ToString()}, ToothPart=\"{toothPart.Name}\", FileName=\"{toothPart.FileName}\")");
                    }

                    result[toothPart] = retVal;
                }
            }
            catch (UserBreakException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception is reported and recorded for this part, and processing
                // continues with the next part.
                ErrorReporting.HandleException(new Exception($"ErrorUpdateCervicalBorderByGingivaFailed(Reason=Exception, ToothPart=\"{toothPart.Name}\", FileName=\"{toothPart.FileName}\")"), true);
                result[toothPart] = RetVal.ToothInitializationExceptionOccured;
            }
        }

        // Every part processed without a rethrown cancellation has exactly one entry. Duplicate
        // parts in the input overwrite their earlier entry.
        return result;
    }
}
