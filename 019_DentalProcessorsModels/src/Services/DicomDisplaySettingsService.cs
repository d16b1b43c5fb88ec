/*
 * Keeps one cached display-settings model for the first DICOM head scan of a jaw and drives that
 * scan's clipping. Apply stores the bounds either on the scan (default axes) or in the model
 * (user-defined axes). With user-defined axes it also sets six clip planes. It then pushes the
 * clip region as shader planes to open non-panoramic implant planning views, switches on preview
 * mode and raises the model's bounding-box event. Reset restores unit bounds and clears the
 * user-axis planes. Restore sets the axis mode and then applies.
 */
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.Services;
using System.Collections.Generic;

namespace DentalProcessors.Models.Services
{
    public class DicomDisplaySettingsService : IDicomDisplaySettingsService
    {
        /// <summary>
        /// Shared across calls. A null jaw or one without head scans returns whatever was cached
        /// before.
        /// </summary>
        private IDicomDisplaySettingsModel _dicomDisplaySettingsModel;

        public IDicomDisplaySettingsModel GetOrCreateDicomDisplaySettingsModel(IJaw jaw)
        {
            if (jaw != null && jaw.DicomHeadScans.Count > 0)
            {
                DicomScan scan = jaw.DicomHeadScans[0];
                // The checks run in this order so the cached model and its scan are null-tested
                // before they are used. A change of jaw, scan instance, disposal state or loaded
                // series replaces the model.
                if (_dicomDisplaySettingsModel == null || 
                    _dicomDisplaySettingsModel.Jaw.Equals(jaw) == false ||
                    _dicomDisplaySettingsModel.DicomData == null ||
                    scan.Equals(_dicomDisplaySettingsModel.DicomData) == false ||
                    _dicomDisplaySettingsModel.DicomData.IsDisposedViewerObject ||
                    scan.LoadedSeriesUID.Equals(_dicomDisplaySettingsModel.DicomData.LoadedSeriesUID) == false
                    )
                {
                    _dicomDisplaySettingsModel = new DicomDisplaySettingsModel(scan, jaw);
                }
            }

            return _dicomDisplaySettingsModel;
        }

        public void ApplyDicomScanClipping(ABox3 bounds, IDicomDisplaySettingsModel model)
        {
            // A null model, or one without a scan, leaves everything untouched.
            DicomScan scan = model?.DicomData;
            if (scan == null)
                return;

            SetClippingBounds(bounds, model);

            if (model.UseUserDefinedAxesInsteadOfDefault)
            {
                // we have three axis, each with upper and lower plane, those are used for clipping, so we need six clipping planes in total
                const int numberOfAxis = 3;

                // For axis i the upper plane goes at index max−i and the lower at max−i−3. For
                // example, with max 5 the upper planes take 5, 4, 3 and the lower 2, 1, 0.
                int maxClipPlaneIndex = model.MaxClipPlaneIndexForUserDefinedAxes;
                for (int i = 0; i < numberOfAxis; i++)
                {
                    Vec3 axis = model.DicomHeadScanBoundingBoxO.GetAxis(i);
                    // Bounds lie in 0..1 and are mapped to −1..1. For example, Max 0.75 gives 0.5,
                    // so the plane sits half an axis vector beyond JawPlanePosition.
                    double positionMin = (bounds.Min[i] - 0.5) * 2;
                    double positionMax = (bounds.Max[i] - 0.5) * 2;

                    scan.SetClipPlane(maxClipPlaneIndex - i, new CPlane(axis.GetNormalized(), model.JawPlanePosition + axis * positionMax));
                    // The lower plane's normal points along the negated axis, so the two planes of
                    // an axis face opposite ways.
                    scan.SetClipPlane(maxClipPlaneIndex - i - numberOfAxis, new CPlane((-axis).GetNormalized(), model.JawPlanePosition + axis * positionMin));
                }
            }

            // Preview mode and the change event come after bounds and planes are set, so listeners
            // see the final state.
            scan.SwitchPreviewMode(true);
            model.RaiseDicomHeadScanBoundingBoxOChanged();
        }

        public void ResetDicomScanClippingBounds(IDicomDisplaySettingsModel model)
        {
            DicomScan scan = model?.DicomData;
            if (scan == null)
            {
                return;
            }

            // The unit box from (0,0,0) to (1,1,1) stands for no user-defined clipping.
            model.SetUserDefinedBounds(new ABox3(Vec3.Zero, new Vec3(1, 1, 1)));

            // The loop includes both ends, covering every index that Apply can set.
            for(int clipPlaneIndex = model.MinClipPlaneIndexForUserDefinedAxes; clipPlaneIndex <= model.MaxClipPlaneIndexForUserDefinedAxes; clipPlaneIndex++)
            {
                scan.ResetClipPlane(clipPlaneIndex);
            }
        }

        public void RestoreDicomScanClippingBounds(IDicomDisplaySettingsModel model, ABox3 bounds, bool useUserDefinedAxis)
        {
            // The mode must be set first, because SetClippingBounds and Apply both branch on it.
            model.UseUserDefinedAxesInsteadOfDefault = useUserDefinedAxis;
            ApplyDicomScanClipping(bounds, model);
        }

        private void UpdateImplantPlanningViewClippingAreas(ABox3 bounds, IDicomDisplaySettingsModel model, ICollection<ImplantPlanningView> ipvs)
        {
            // Six slots, two per axis: 2i holds the upper plane and 2i+1 the lower. Slots not
            // written keep the array default, including all six when visualization is off.
            Vec4[] isInScaneSpaceDecisionPlanes = new Vec4[6];
            if (model.VisualizeClippingAreaInImplantPlanningViews)
            {
                int numberOfAxis = 3;
                for (int i = 0; i < numberOfAxis; i++)
                {
                    Vec3 axis = model.DicomHeadScanBoundingBoxO.GetAxis(i);
                    double positionMin = (bounds.Min[i] - 0.5) * 2;
                    double positionMax = (bounds.Max[i] - 0.5) * 2;

                    var upper = new CPlane(axis.GetNormalized(), model.JawPlanePosition + axis * positionMax);
                    // Only a bound that cuts inside the box is written: Max below 1 for the upper
                    // plane, or Min above 0 for the lower.
                    if (positionMax < 1)
                    {
                        // Stored as the negated plane normal plus the plane's distance to the
                        // origin.
                        isInScaneSpaceDecisionPlanes[i * 2] = new Vec4(-upper.Normal.x, -upper.Normal.y, -upper.Normal.z, upper.DistanceToOrigin);
                    }

                    var lower = new CPlane((-axis).GetNormalized(), model.JawPlanePosition + axis * positionMin);
                    if (positionMin > -1)
                    {
                        isInScaneSpaceDecisionPlanes[i * 2 + 1] = new Vec4(-lower.Normal.x, -lower.Normal.y, -lower.Normal.z, lower.DistanceToOrigin);
                    }
                }
            }

            foreach (var ipv in ipvs)
            {
                // Panoramic views receive no clip planes and are not redrawn.
                if (!ipv.IsPanoramic)
                {
                    if (ipv.CutTextureObject != null)
                    {
                        ipv.CutTextureObject.SetRenderEffectParameter("dicomClipAreaVizPlanes", isInScaneSpaceDecisionPlanes);
                        ipv.CutTextureObject.SetRenderEffectParameter("dicomClipAreaOutOfBoundsColor", Config.ApplicationSettings.DicomViewControlClippingInImplantPlanningViewColorModifier);
                        ipv.CutTextureObject.SetRenderEffectParameter("dicomClipAreaOutOfBoundsColorWeight", Config.ApplicationSettings.DicomViewControlClippingInImplantPlanningViewColorWeightModifier);
                    }

                    if (ipv.CutTextureObjectPrimary != null)
                    {
                        ipv.CutTextureObjectPrimary.SetRenderEffectParameter("dicomClipAreaVizPlanes", isInScaneSpaceDecisionPlanes);
                        ipv.CutTextureObjectPrimary.SetRenderEffectParameter("dicomClipAreaOutOfBoundsColor", Config.ApplicationSettings.DicomViewControlClippingInImplantPlanningViewColorModifier);
                        ipv.CutTextureObjectPrimary.SetRenderEffectParameter("dicomClipAreaOutOfBoundsColorWeight", Config.ApplicationSettings.DicomViewControlClippingInImplantPlanningViewColorWeightModifier);
                    }

                    ipv.SceneSecondary.EnforceDrawSoon();
                }
            }
        }


        private void SetClippingBounds(ABox3 bounds, IDicomDisplaySettingsModel model)
        {
            // Exactly one of scan and model gets the real bounds, and the other gets the unit box.
            if (!model.UseUserDefinedAxesInsteadOfDefault)
            {
                model.DicomData.Bounds = bounds;
                model.SetUserDefinedBounds(new ABox3(Vec3.Zero, new Vec3(1, 1, 1)));
            }
            else
            {
                model.DicomData.Bounds = new ABox3(Vec3.Zero, new Vec3(1, 1, 1));
                model.SetUserDefinedBounds(bounds);
            }

            // The views are updated with the same bounds in both modes.
            UpdateImplantPlanningViewClippingAreas(bounds, model, ImplantPlanningHelper.OpenedImplantPlanningViews);
        }
    }
}
