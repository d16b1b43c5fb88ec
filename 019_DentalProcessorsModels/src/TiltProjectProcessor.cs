/*
 * Decides whether a tilt-project step applies to a jaw and at what priority, then does the
 * follow-up work when the step ends or is undone. GetApplicableTeeth narrows the base result using
 * settings, the parts present, registration state and occlusal axes, and adjusts the caller's
 * priority by reference. PrepareAction takes a snapshot of the jaw's tilt-project matrix and
 * required flag unless they are already set. FinalizeAction compares the live matrix with that
 * snapshot, may clear unregistered flags, applies transforms to meshes and resaves files.
 * UndoAction restores the snapshot and moves tooth-related objects by the resulting difference.
 */
using System;
using System.Collections.Generic;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Ioc;
using DentalData;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.ModelBuilder.Services;
using DentalProcessors.Models.Interface.Services;
using DentalHelperLib;
using DentalHelperLib.Service;
using static System.Math;

namespace DentalProcessors.Models
{

    public class TiltProjectProcessor : IProcessor, ITiltProjectProcessor
    {
        /// <summary>
        /// Each service is resolved once, when the instance is built. The internal setters let code
        /// in the same assembly replace a service after construction.
        /// </summary>
        internal IResaveScanInfoService ResaveScanInfoService { get; set; } = DependencyLocator.GetDependency<IResaveScanInfoService>();

        internal ICheckLicenseService CheckLicenseService { get; set; } = DependencyLocator.GetDependency<ICheckLicenseService>();

        internal IResaveScandataService ResaveService { get; set; } = DependencyLocator.GetDependency<IResaveScandataService>();

        internal IPointCloudTriangulationService PointCloudTriangulationService { get; set; } = DependencyLocator.GetDependency<IPointCloudTriangulationService>();

        internal IModelBuilderTransformationService ModelBuilderTransformationService { get; set; } =
            DependencyLocator.GetDependency<IModelBuilderTransformationService>();


        /// <summary>
        /// Sets the inherited flags and the control type name. AllowTiltProjectWithOrtho starts
        /// false, so ortho and study-model modes get no applicable teeth until a caller sets it.
        /// </summary>
        public TiltProjectProcessor()
        {
            ControlTypeName = "DentalProcessorControls.TiltProjectProcessorControl";
            JawMovementAllowed = false;
            TiltProjectInsideModelAlignment = false;
            AllowTiltProjectWithOrtho = false;
            ProcessorBackupIgnoreTiltProjectMatrixChangesForToothPartTransformation = true;
            NeedsToBeSecretlyAddedToWizard = true;
        }

        /// <summary>
        /// When false, FinalizeAction passes the change in the tilt-project matrix to the
        /// model-builder transformation service.
        /// </summary>
        public bool TiltProjectInsideModelAlignment { get; set; }
        public bool AllowTiltProjectWithOrtho { get; set; }

        /// <summary>
        /// Both priorities are read from settings once, when the type is initialized. Later changes
        /// to those settings are not seen here.
        /// </summary>
        private static readonly int TiltProjectForcedHighPriority = Config.ApplicationSettings.TiltProjectForcedHighPriority;
        private static readonly int TiltProjectForcedHighPriorityEvenAboveBiteRegistration = Config.ApplicationSettings.TiltProjectForcedHighPriorityEvenAboveBiteRegistration;


        /// <summary>
        /// Null until PrepareAction copies it from the jaw. A non-null value lets
        /// GetApplicableTeeth return early, and true skips its forbidden-parts check.
        /// </summary>
        public bool? TiltProjectRequiredBeforeStart { get; set; }
        /// <summary>
        /// A NaN, infinite or zero matrix counts as unset. PrepareAction then replaces it with the
        /// jaw's current matrix.
        /// </summary>
        public Matrix4 JawTiltProjectMatrixBeforeProcessorStart { get; set; }
        /// <summary>
        /// Read only by FinalizeAction. Null skips the wax-bite pass, true picks the upper teeth
        /// and false picks the lower teeth.
        /// </summary>
        public bool? TiltProjectDidStartOnUpperJaw { get; set; }


        /// <summary>
        /// Turns point clouds into meshes. Only parts that have vertices but no triangles are
        /// triangulated, excluding the listed part types, and nothing happens unless one of the two
        /// license modules is active.
        /// </summary>
        public void TriangulateRequiredParts()
        {
            if (!(  this.CheckLicenseService.IsModuleActive(LicensableFeature.DenMotion)
                 || this.CheckLicenseService.IsModuleActive(LicensableFeature.Ortho)))
            {
                return;
            }

            // Assumes ApplicableTeeth holds at least one tooth, because the jaw is reached through
            // its first element.
            foreach (var part in ApplicableTeeth[0].Jaw.AllParts)
            {
                if (part.VertexCount > 0 && part.TriangleCount == 0 &&
                    part.PartType != ToothPartType.ArtexSolid && !ToothPartTypeCollection.ImportedMarginsOfAllTypes.Contains(part.PartType) &&
                    part.PartType != ToothPartType.GumBlend 
                    && part.PartType != ToothPartType.FacebowArcXorSolid)
                {
                    // The HourGlassHolder is disposed when each Triangulate call returns or
                    // throws.
                    using (new HourGlassHolder())
                    {
                        PointCloudTriangulationService.Triangulate(part);
                    }
                }
            }
        }

        /// <summary>
        /// Reports every part type as modified.
        /// </summary>
        public override ToothPartTypeCollection GetModifiedParts()
        {
            return ToothPartTypeCollection.All;
        }
        /// <summary>
        /// If any of these parts is on the jaw and the jaw did not require a tilt project,
        /// GetApplicableTeeth drops the priority to zero or excludes the jaw, depending on a
        /// setting.
        /// </summary>
        public ToothPartTypeCollection GetForbiddenPartsIfTiltProjectNotRequired()
        {
            return new ToothPartTypeCollection(
                    ToothPartType.MarginLineFabrication,
                    ToothPartType.MarginLineCap,
                    ToothPartType.MarginPoints,
                    ToothPartType.MarginSpline,
                    ToothPartType.MarginLineAndPointsImportedOrthoAnalyzerLower,
                    ToothPartType.MarginLineAndPointsImportedOrthoAnalyzerUpper,
                    ToothPartType.MarginLineAndPointsImportedOrthoAnalyzerOfTooth,
                    ToothPartType.MarginLineAndPointsImportedOrthoAnalyzerAll,
                    ToothPartType.ImportedModel,
                    ToothPartType.ImportedModelSolidVox,
                    ToothPartType.ImportedModelCutVox,
                    ToothPartType.ImportedModelSolidPly,
                    ToothPartType.ImportedModelSolidStl,
                    ToothPartType.nonNEDG_Face
                    );
        }
		/// <summary>
		/// No part type is forbidden outright. This empty collection is what the per-tooth check in
		/// GetApplicableTeeth passes to GetPartByType.
		/// </summary>
		public override ToothPartTypeCollection GetForbiddenParts()
		{
			return new ToothPartTypeCollection();
		}

		/// <summary>
		/// An empty list means the step does not apply. A non-empty list is returned together with
		/// a priority that may have been changed through the ref parameter, so the caller must read
		/// both.
		/// </summary>
		public override List<Tooth> GetApplicableTeeth(List<Tooth> tryTeeth, ref int priority)
        {
            var appli = base.GetApplicableTeeth(tryTeeth, ref priority);
            // Skips all filtering and priority changes when the wizard may step back and the
            // required flag has already been captured.
            if (this.WizardBackAllowedEvenWithoutApplicableTeeth && TiltProjectRequiredBeforeStart != null)
                return appli;

            bool requiredNotAllowed = false;

            if (appli != null && appli.Count > 0)
            {
                // Sorts the wax bites of the jaw. An unregistered wax bite on a tooth without scan
                // data counts as unregistered. A wax bite counts as registered when its jaw does
                // not require a tilt project and it is either registered or sits on registered
                // scan data. The first registered one ends the loop.
                if (Config.ApplicationSettings.DuplicateDentureTiltProjectUseHighestPriorityIfNoJawScanAndAllDentureScansAreUnregistered)
                {
                    var hasUnregisteredWaxBites = false;
                    var hasRegisteredWaxBites = false;

                    foreach (var tooth in appli[0].Jaw.Teeth)
                    {
                        var waxBite = tooth[ToothPartType.WaxBite];
                        if (waxBite != null)
                        {
                            if (waxBite.IsUnregistered == true)
                            {
                                if (tooth[ToothPartType.ScanData] == null)
                                {
                                    hasUnregisteredWaxBites = true;
                                    continue;
                                }
                                if (tooth[ToothPartType.ScanData].IsUnregistered == true ||
                                    tooth.Jaw.TiltProjectRequired == true)
                                {
                                    continue;
                                }

                                hasRegisteredWaxBites = true;
                                break;
                            }

                            if (tooth.Jaw.TiltProjectRequired != true)
                            {
                                hasRegisteredWaxBites = true;
                                break;
                            }
                        }
                    }

                    // Example: two teeth, each with an unregistered wax bite and no scan data.
                    // hasUnregisteredWaxBites becomes true and hasRegisteredWaxBites stays false,
                    // so the highest priority is set and every later check is skipped.
                    if (hasUnregisteredWaxBites && !hasRegisteredWaxBites)
                    {
                        priority = TiltProjectForcedHighPriorityEvenAboveBiteRegistration;
                        return appli;
                    }
                }

                if (!appli[0].Jaw.TiltProjectRequired.GetValueOrDefault(false) && TiltProjectRequiredBeforeStart != true)
                {
                    if (appli[0].Jaw.AllPartsOfTypes(GetForbiddenPartsIfTiltProjectNotRequired()).Count > 0)
                    {
                        requiredNotAllowed = true;
                        if (Config.ApplicationSettings.TiltProjectIsAllowedLaterDuringProjectDesign)
                        {
                            priority = 0;
                        }
                        else
                        {
                            return new List<Tooth>();
                        }
                    }
                }

                foreach (var tooth in appli)
                {
                    // The && binds tighter than ||. A tooth excludes the whole jaw if it lacks a
                    // valid tooth number and is not a multidie, or if it has both a forbidden part
                    // and scan data.
                    if (!tooth.HasValidToothNumber && !tooth.IsMultidie ||
                        tooth.GetPartByType(GetForbiddenParts()) != null && tooth.GetPartByType(ToothPartTypeCollection.ScanData) != null)
                    {
                        return new List<Tooth>();
                    }
                }
            }

            // A null base result becomes an empty list, so callers never receive null from here.
            if (appli == null || appli.Count == 0)
                return appli ?? new List<Tooth>();

            if (appli[0].Jaw.ModelBuilderSettings != null)
            {
                ModelType modelType = appli[0].Jaw.ModelBuilderSettings.ModelType;
                // Models in the articulator coordinate system exclude the jaw. An assumed
                // articulator alignment keeps the jaw listed but drops a positive priority to
                // zero.
                if (modelType != null && modelType.ModelIsInArticulatorCoordinateSystem)
                    return new List<Tooth>();
                if (priority > 0 && appli[0].Jaw.HasArticulatorDataAlignmentAssumed)
                    priority = 0;
            }

            if (Config.ApplicationSettings.OrthoMode || Config.ApplicationSettings.StudyModelMode)
            {
                if (!this.AllowTiltProjectWithOrtho)
                    return new List<Tooth>();
            }

            // Every tooth of the jaw must be applicable. A partial selection is rejected.
            if (appli.Count == 0 || appli[0].Jaw == null || appli[0].Jaw.Teeth.Count != appli.Count)
            {
                return new List<Tooth>();
            }

            var unregisteredBiteException = false;
            // A jaw that still needs bite registration is excluded, with one exception. The
            // setting must be on, the antagonist must be a lower or upper jaw antagonist, and both
            // jaws must need registration. That case is flagged so it gets the even-higher
            // priority below.
            if (appli[0].Jaw.BiteRegistrationRequired)
            {
                AntagonistType antagonistType = appli[0].Jaw.AntagonistType;

                if (Config.ApplicationSettings.DentalProjectDoNotSetOcclusalAxesToUnregisteredJawsIfBothAreUnregistered)
                {
                    if (antagonistType == AntagonistType.LowerJawAntagonist ||
                        antagonistType == AntagonistType.UpperJawAntagonist)
                    {
                        if (appli[0].Jaw.BiteRegistrationRequiredBothOfLowerJawAndOfUpperJaw)
                        {
                            unregisteredBiteException = true;
                        }
                        else
                        {
                            return new List<Tooth>();
                        }
                    }
                    else
                    {
                        return new List<Tooth>();
                    }
                }
                else
                {
                    return new List<Tooth>();
                }
            }

            // Looks for a scanned tooth with no reconstruction whose occlusal axis is NaN,
            // infinite or zero. Remaining-dentition and primary teeth are left out.
            var hasAtLeastOneToothWithoutReconstructionButWithScans = false;

            foreach (var tooth in appli[0].Jaw.Teeth)
            {
                // 'RemainingDentition' and 'lower jaw for a upper jaw-reconstruction' should not be listed here!
                // Otherwise the high priority would never be reached, because of the missing scan data.
                if (tooth.ReconstructionType != ReconstructionType.RemainingDentition &&
                    tooth.GetPartByType(ToothPartTypeCollection.ScanData) != null &&
                    tooth.GetPartByType(ToothPartTypeCollection.Reconstructions) == null &&
                    tooth.ReconstructionType != ReconstructionType.PrimaryTooth)
                {
                    if (tooth.AxisOcclusal.isNaN_Or_Infinity || tooth.AxisOcclusal.isZeroVector)
                        hasAtLeastOneToothWithoutReconstructionButWithScans = true;
                }
            }

            // The && binds tighter than ||. Example: incoming priority 5 with a jaw that requires
            // a tilt project gives the forced priority. Incoming 0 with the same jaw and no
            // axis-less tooth gives HighPriority. An axis-less tooth forces the high priority even
            // from 0.
            if (hasAtLeastOneToothWithoutReconstructionButWithScans ||
                priority > 0 && appli[0].Jaw.TiltProjectRequired.GetValueOrDefault(false))
            {
                priority = unregisteredBiteException ? TiltProjectForcedHighPriorityEvenAboveBiteRegistration : TiltProjectForcedHighPriority;
            }
            else if (priority == 0 && appli[0].Jaw.TiltProjectRequired.GetValueOrDefault(false))
            {
                priority = HighPriority;
            }

            // Overrides every priority set above, while keeping the teeth listed.
            if (requiredNotAllowed)
                priority = 0;

            return appli;
        }

        /// <summary>
        /// The snapshot is only filled when unset, so a snapshot that already exists stays as the
        /// undo and finalize baseline. Both values are captured before base.PrepareAction runs.
        /// </summary>
        public override void PrepareAction()
        {
            if (JawTiltProjectMatrixBeforeProcessorStart.isNaN_Or_Infinity || JawTiltProjectMatrixBeforeProcessorStart.isZero)
                JawTiltProjectMatrixBeforeProcessorStart = GetJaw().TiltProjectMatrix;

            if (!TiltProjectRequiredBeforeStart.HasValue)
                TiltProjectRequiredBeforeStart = GetJaw().TiltProjectRequired;
            
            base.PrepareAction();
        }
        
        /// <summary>
        /// The order matters. Axes are set first, the required flag is cleared, flags are adjusted,
        /// transforms are forwarded and applied, files are resaved, and axis metadata is stored
        /// last.
        /// </summary>
        public override void FinalizeAction()
        {
            // Runs before the passes below that read AxisOcclusal.
            GetJaw().SetAxisOcclusalAfterTiltProject();

            // Only a flag with a value is cleared. Null stays null.
            if (ApplicableTeeth[0].Jaw.TiltProjectRequired.HasValue)
                ApplicableTeeth[0].Jaw.TiltProjectRequired = false;

            TriangulateRequiredParts();

            var antagonistType = ApplicableTeeth[0].Jaw.AntagonistType;

            // With both jaws unregistered, only one side is marked registered. The lower side wins
            // if any of its unregistered scan or imported-lower parts has a valid occlusal axis,
            // and then the upper pass is skipped.
            if (Config.ApplicationSettings.DentalProjectDoNotSetOcclusalAxesToUnregisteredJawsIfBothAreUnregistered)
            {
                if (antagonistType == AntagonistType.LowerJawAntagonist ||
                    antagonistType == AntagonistType.UpperJawAntagonist)
                {
                    if (ApplicableTeeth[0].Jaw.BiteRegistrationRequiredBothOfLowerJawAndOfUpperJaw)
                    {

                        var didNotResetUnregisteredLower = false;

                        // Is lower an unregistered scan with valid axesOcclusal (which are calculated in 'tiltProjection.Transform')?
                        foreach (var toothPart in ApplicableTeeth[0].Jaw.AllParts)
                        {
                            if (toothPart.PartType is ToothPartType.ScanData or ToothPartType.ImportedModelLower)
                            {
                                if (toothPart.IsLower == true)
                                {
                                    if (toothPart.IsUnregistered == true)
                                    {
                                        if (!toothPart.AxisOcclusal.isNaN_Or_Infinity && !toothPart.AxisOcclusal.isZeroVector)
                                        {
                                            didNotResetUnregisteredLower = true;
                                            toothPart.IsUnregistered = false;
                                        }
                                    }
                                }
                            }
                        }
                        
                        if (!didNotResetUnregisteredLower)
                        {
                            // Same for the upper one
                            foreach (var toothPart in ApplicableTeeth[0].Jaw.AllParts)
                            {
                                if (toothPart.PartType is ToothPartType.ScanData or ToothPartType.ImportedModelLower)
                                {
                                    if (toothPart.IsUpper == true)
                                    {
                                        if (toothPart.IsUnregistered == true)
                                        {
                                            if (!toothPart.AxisOcclusal.isNaN_Or_Infinity && !toothPart.AxisOcclusal.isZeroVector)
                                            {
                                                toothPart.IsUnregistered = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (Config.ApplicationSettings.DuplicateDentureTiltProjectUseHighestPriorityIfNoJawScanAndAllDentureScansAreUnregistered)
            {
                // Is the wax bite other jaw missing while all registered scans are tilt projected?
                // If yes, reassign unrequired tilt project. This else block will be entered during tilt project of the condyle registration wax bites.
                if (TiltProjectDidStartOnUpperJaw != null)
                {
                    var hasUnregisteredWaxBites = false;
                    var hasRegisteredWaxBites = false;

                    foreach (var tooth in ApplicableTeeth[0].Jaw.Teeth)
                    {
                        var scan = tooth[ToothPartType.WaxBite];
                        if (scan != null)
                        {
                            if (scan.IsUnregistered == true)
                            {
                                if (tooth[ToothPartType.ScanData] == null)
                                {
                                    hasUnregisteredWaxBites = true;
                                    continue;
                                }
                                if (tooth[ToothPartType.ScanData].IsUnregistered == true ||
                                    tooth.Jaw.TiltProjectRequired == true)
                                {
                                    continue;
                                }
                            }

                            if (tooth.Jaw.TiltProjectRequired != true)
                            {
                                hasRegisteredWaxBites = true;
                                break;
                            }
                        }
                    }

                    if (hasUnregisteredWaxBites && !hasRegisteredWaxBites)
                    {
                        // Only the wax bites on the side where the step started are marked
                        // registered, and each change is logged as a session event.
                        foreach (var t in TiltProjectDidStartOnUpperJaw == true ? ApplicableTeeth[0].Jaw.UpperTeeth : ApplicableTeeth[0].Jaw.LowerTeeth)
                        {
                            if (t[ToothPartType.WaxBite] is { IsUnregistered: true } tooth)
                            {
                                ErrorReporting.AddSessionEvent($"DuplicateDentureTiltProjectSetIsUnregisteredToFalseForDentureScan({tooth.Name})");
                                tooth.IsUnregistered = false;
                            }
                        }
                    }
                }
            }

            // The change applied during the step is computed as the inverse of the snapshot times
            // the current matrix. With an identity snapshot, the change equals the current matrix.
            // A NaN or zero result, such as from a singular snapshot, is skipped.
            if (!TiltProjectInsideModelAlignment)
            {
                var currentMatrix = GetJaw().TiltProjectMatrix;
                if (!JawTiltProjectMatrixBeforeProcessorStart.isAlmostEqual(currentMatrix))
                {
                    var tp = JawTiltProjectMatrixBeforeProcessorStart.Inverse() * currentMatrix;
                    if (!tp.isNaN_Or_Infinity && !tp.isZero)
                    {
                        if (GetJaw().ModelBuilderSettings != null)
                        {
                            ModelBuilderTransformationService?.TransformModelData(tp, GetJaw().ModelBuilderSettings);
                        }
                    }
                }
            }

            // Parts that are neither moveable objects nor model-builder helpers get their
            // transform applied to the mesh. Unregistered parts, or all parts when the force
            // setting is on, are resaved.
            ToothPart lastResaved = null;
            var hadResave = false;

            foreach (var part in ApplicableTeeth[0].Jaw.AllParts)
            {
                if (!(ToothPartTypeCollection.MoveableObjects.Contains(part.PartType) || ToothPartTypeCollection.ModelBuilderHelperParts.Contains(part.PartType)))
                {
                    part.ApplyTransformationToMesh();
                    if (part.IsUnregistered != null || Config.ApplicationSettings.JawRegistrationProcessorResaveUnregisteredFiles_ForceAll)
                    {
                        if (ResaveService.ReSaveFileIfUnregisteredToRegistered(part, true))
                        {
                            if (part.PartType is ToothPartType.ScanData or ToothPartType.ImportedModelLower)
                            {
                                lastResaved = part;
                                hadResave = true;
                            }
                        }
                    }
                }
            }

            // Once a scan or imported-lower part has been resaved with its transform applied, the
            // jaw's tilt-project matrix is reset to identity.
            if (hadResave)
                ApplicableTeeth[0].Jaw.TiltProjectMatrix = Matrix4.Identity;

            // Only the last resaved scan-type part, in AllParts order, gets its scan info file
            // rewritten.
            if(lastResaved != null)
                ResaveScanInfoService?.ReSaveScanInfoFile(lastResaved);

            StoreOcclusalAxisFromTiltProjectProcessorToMeshMetaData();
        }

        /// <summary>
        /// Records the live matrix, restores the snapshot, then runs the base undo. If the matrix
        /// then differs from the recorded one, rev = tp.Inverse() * tpnew moves markups, DICOM head
        /// scans, the stored nasal axis, the cut view, custom views and smile-design helpers.
        /// Matrices that are almost equal move nothing.
        /// </summary>
        public override void UndoAction()
        {
            var tp = GetJaw().TiltProjectMatrix;

            GetJaw().TiltProjectMatrix = JawTiltProjectMatrixBeforeProcessorStart;

            base.UndoAction();

            var tpnew = GetJaw().TiltProjectMatrix;

            if (!tp.isAlmostEqual(tpnew))
            {
                var rev = tp.Inverse() * tpnew;
                if (!rev.isNaN_Or_Infinity && !rev.isZero)
                {
                    GetJaw().MarkupObjectsTransformAllToothRelated(rev, null);
                    GetJaw().TransformDicomHeadScans(rev);
                    GetJaw().TransformAxisNasalIfStored(rev);
                    GetJaw().CutViewController?.TransformCut(rev);
                    GetScene()?.CustomViewsTransformByMatrix(rev);
                    GetJaw().SmileDesignHelpersTransformAllToothRelated(rev, false);
                }
            }
        }

        /// <summary>
        /// Saves each valid scan-data occlusal axis in the mesh metadata under a fixed key. NaN,
        /// infinite and zero axes are not written.
        /// </summary>
        private void StoreOcclusalAxisFromTiltProjectProcessorToMeshMetaData()
        {
            foreach (var part in GetJaw().AllPartsOfTypes(ToothPartTypeCollection.ScanData))
            {
                if (!part.AxisOcclusal.isNaN_Or_Infinity && !part.AxisOcclusal.isZeroVector)
                {
                    part.SetMeshData_Direction("OcclusalAxisFromTiltProjectProcessor", part.AxisOcclusal);
                }
            }
        }
    }
}
