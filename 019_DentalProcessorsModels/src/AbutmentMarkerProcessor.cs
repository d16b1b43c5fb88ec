/*
 * Applies the scanbody (marker) matchings held in MainModel to the teeth when the step is
 * finalized. For each matched tooth it assigns the selected implant config and loads that config's
 * library parts. It positions those parts with the matching matrix, adds the marker and support
 * parts, then transforms every involved part and tags it with this processor. PrepareAction must
 * run before FinalizeAction: it clears stale markers and mismatched matching parts, reverts scan
 * extractions, and snapshots each tooth's ImplantConfig once so UndoAction can put it back.
 * IsApplicableTooth filters teeth by configuration, the implant library, the implant type and the
 * parts already present, and sets their priority.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfig.Ioc;
using DentalConfig.Services.UI;
using DentalData;
using DentalData.LibraryServices;
using DentalHelperLib;
using DentalProcessors.Models.Interface;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Models;
using DentalProcessors.Models.Interface.AbutmentMarkerMatching.Services;
using DentalProcessors.Models.Interface.Services;
using EnumerableExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalProcessors.Models
{
    public class AbutmentMarkerProcessor : IProcessor, IAbutmentMarkerProcessorNew
    {
        /// <summary>
        /// Teeth with these implant types are rejected in IsApplicableTooth.
        /// ReassignImplantTypeIfNecessary traces them as unexpected. GetForbiddenImplantTypes
        /// returns the same two types as a new collection.
        /// </summary>
        internal readonly static ImplantType[] ForbiddenImplantTypes = [ImplantType.RBType_Implant, ImplantType.RBType_NonFunctional];

        /// <summary>
        /// Each service is resolved from DependencyLocator when the processor is constructed. The
        /// internal setters let another instance be assigned afterwards.
        /// </summary>
        internal IDentalProcessorFactoryService DentalProcessorFactoryService { get; set; } = DependencyLocator.GetDependency<IDentalProcessorFactoryService>();
        internal IAbutmentMarkerMatchingConfigService ConfigService { get; set; } = DependencyLocator.GetDependency<IAbutmentMarkerMatchingConfigService>();
        internal ICheckLicenseService LicenseService { get; set; } = DependencyLocator.GetDependency<ICheckLicenseService>();
        internal ILoadImplantPartsService LoadPartsService { get; set; } = DependencyLocator.GetDependency<ILoadImplantPartsService>();
        internal IAbutmentBottomService AbutmentBottomService { get; set; } = DependencyLocator.GetDependency<IAbutmentBottomService>();
        internal IScanAbutmentScanUpdateService ScanAbutmentScanUpdateService { get; set; } = DependencyLocator.GetDependency<IScanAbutmentScanUpdateService>();
        internal IUIMessagingService UIMessagingService { get; set; } = DependencyLocator.GetDependency<IUIMessagingService>();
        internal ILibraryMeshService LibraryMeshService { get; set; } = DependencyLocator.GetDependency<ILibraryMeshService>();
        internal IMarkerMatchingMainModelService MainModelService { get; set; } = DependencyLocator.GetDependency<IMarkerMatchingMainModelService>();
        internal IErrorReportingService ErrorReportingService { get; set; } = DependencyLocator.GetDependency<IErrorReportingService>();
        /// <summary>
        /// Holds each applicable tooth's ImplantConfig as captured by the first PrepareAction. It
        /// stays null until then, and later prepares keep that first snapshot, so UndoAction
        /// restores the configs from before the first prepare.
        /// </summary>
        private Dictionary<Tooth, ImplantConfig>? _implantConfigBackups;

        public AbutmentMarkerProcessor()
        {
            // Names the control type as an assembly-qualified type string rather than a type
            // reference.
            ControlTypeName = "DentalProcessors.ViewModels.AbutmentMarkerProcessorViewModel, DentalProcessors.ViewModels";
            ModifiesOnlyOnePart = false;
            JawMovementAllowed = false;
            AddingPartsByOtherBackgroundComponentsIsAllowed = false;
            _licensableFeature = LicensableFeature.ImplantMatching_AbutmentMarkerProcessor;
            ShowOnlyIfHighPriorityOrExactlyOneToothIsApplicable = false;
        }

        /// <summary>
        /// Selection and matching state that FinalizeAction reads. While it is null, finalizing
        /// does nothing beyond the base call.
        /// </summary>
        public MarkerMatchingMainModel? MainModel { get; set; }

        //==============================================================================
        //  Finalize
        //==============================================================================
        public override void FinalizeAction()
        {
            base.FinalizeAction();

            if (MainModel == null) 
            {
                return; 
            }
            // This check covers all teeth before any is changed. If even one tooth has a complete
            // selection but an unfinished matching, the error is reported and no tooth is
            // modified.
            var teethWithMissingMatching = MainModelService.GetTeethWithCompleteSelectionButIncompleteMatching(MainModel).ToArray();
            if (teethWithMissingMatching.Length > 0)
            {
                ErrorReportingService.HandleException(new Exception($"Prosthetic components were selected for teeth {string.Join(", ", teethWithMissingMatching.Select(t => t.ToothNumberForDisplay))}, " +
                                                $" but their respective scanbodies were not matched")
                    ,false);
                return;
            }

            // A return inside this loop leaves teeth handled earlier already modified. It also
            // skips the closing steps after the loop (warning reset, flags, scan-abutment update).
            foreach (var teethWithSelectionModel in MainModel.ImplantPartsSelectionForTeeth)
            {
                Tooth currentTooth = teethWithSelectionModel.Tooth;
                // A null config means nothing is selected. It is still passed to the compatibility
                // check, but afterwards the tooth is left untouched.
                ImplantConfig? selectedImplantConfigIncludingNothingSelectedConfig = teethWithSelectionModel.ProstheticSelectionModel.SelectedImplantConfig;

                if (!MainModelService.AreDesignedPartsCompatibleWithProstheticSelection(currentTooth,selectedImplantConfigIncludingNothingSelectedConfig))
                {
                    ErrorReportingService.HandleException(new Exception($"{selectedImplantConfigIncludingNothingSelectedConfig?.CAMDescriptorForSelected ?? "No library"} cannot be selected for tooth {currentTooth.ToothNumberForDisplay}, " +
                        $"that previously contained {currentTooth.ImplantConfig?.CAMDescriptorForSelected ?? "no library"}, " +
                        $"because there is already a designed restoration on the tooth incompatible with this selection."), false);
                    return;
                }

                if (selectedImplantConfigIncludingNothingSelectedConfig != null)
                {
                    // The tooth is skipped with its config unchanged when it has no matching
                    // model, no matrix or no support part.
                    var matchingModel = MainModel.MarkerMatchingModelsForTeeth.FirstOrDefault(m => m.Tooth == currentTooth);
                    if (matchingModel != null)
                    {
                        Matrix4? matrix = matchingModel.Matrix;
                        if (matrix != null)
                        {
                            ToothPart? part = matchingModel.SupportPart;
                            if (part != null)
                            {
                                // A support part already tagged by this processor or by the named
                                // processor is only re-transformed. The tooth keeps its config and
                                // no library parts are loaded for it.
                                if (part.GetProcessorsUsed(typeof(AbutmentMarkerProcessor)) ||
                                    part.GetProcessorsUsed("DentalProcessors.SelectAbutmentSupportForExistingImplantProcessor"))
                                {
                                    //We normally don't reload scan abutments since they are part of the scan.
                                    //If this part has been processed by this processor, then it is a scan
                                    //and it was placed at the distance defined by the scanbody that was matched.
                                    //No need to move those back by scan distance from Matrix4.
                                    currentTooth.GetAllPartsByType(ToothPartTypeCollection.ImplantPartsToLoadFromLibrary.Join(ToothPartType.ImplantLibraryPartLoadedByAbutmentMarkerProcessor))
                                        .ForEach(part => part.ApplyTransformationToMeshUsingJawMatrix());
                                    // Moves straight to the next tooth, so nothing below runs for
                                    // this one.
                                    continue;
                                }

                                // This must happen before ReassignImplantTypeIfNecessary, which
                                // reads the tooth's config and its library type.
                                teethWithSelectionModel.Tooth.ImplantConfig = selectedImplantConfigIncludingNothingSelectedConfig;

                                // Gathers the marker, the support, the jaw scan and the loaded
                                // library parts so one transform step can handle them all.
                                List<ToothPart> partsToTransform = [];
                                //Markers to show matching Marker
                                var markerPart = matchingModel.MarkerPart;
                                if (markerPart != null)
                                {
                                    partsToTransform.Add(markerPart);
                                    //show matching Markers in any case
                                    if (!currentTooth.Parts.Contains(markerPart))
                                    {
                                        currentTooth.AddPart(markerPart); ;
                                    }
                                }

                                //SupportPart to determine the position
                                partsToTransform.Add(part);
                                if (!currentTooth.Parts.Contains(part))
                                {
                                    currentTooth.AddPart(part); ;
                                }

                                //Additional showed jaw marker
                                var additionalJawMarker = matchingModel.JawScan;
                                if (additionalJawMarker != null)
                                {
                                    partsToTransform.Add(additionalJawMarker);
                                }

                                //aligh matrix
                                var newPartsToBeLoadedFromImplantConfig = LoadNecessaryLibraryParts(matchingModel);
                                // The value is safe to read because matrix was checked for null
                                // above. Each loaded part gets the matching matrix as its
                                // MatrixToWorld before it joins the tooth.
                                ApplyRegistrationToParts(matrix!.Value, newPartsToBeLoadedFromImplantConfig);
                                foreach (var implantPart in newPartsToBeLoadedFromImplantConfig)
                                {
                                    //If there is already a part of this type present, remove it first
                                    var existingPart = currentTooth[implantPart.PartType];
                                    if (existingPart != null)
                                    {
                                        currentTooth.RemovePart(existingPart);
                                        UIMessagingService.TraceAssert("Why is old part still in scene? Matching service should have removed it");
                                    }
                                    currentTooth.AddPart(implantPart);
                                    partsToTransform.Add(implantPart);
                                }

                                //Remove parts that have already been disposed
                                RemoveDisposedParts(currentTooth);

                                // The tag set here is what the check above detects on a later
                                // finalize, which stops the parts from being placed a second time.
                                partsToTransform.ForEach(part =>
                                {
                                    part.ApplyTransformationToMeshUsingJawMatrix();
                                    part.InitMeshAccelerators();
                                    part.SetProcessorsUsed(typeof(AbutmentMarkerProcessor));
                                });

                                // Runs after the transforms so that segmentation uses the
                                // support's final position and occlusal axis.
                                ToothPart? abutmentSupport = currentTooth.GetPartByType(ToothPartType.ImplantAbutmentSupport);
                                if (abutmentSupport != null)
                                {
                                    AbutmentBottomService.AbutmentSupportSegmentBorders(abutmentSupport, abutmentSupport.AxisOcclusal);
                                }

                                ReassignImplantTypeIfNecessary(currentTooth);
                            }
                        }
                    }
                }
            }
            // These steps cover every applicable tooth, including teeth that were skipped or had
            // no matching.
            ImplantLibrary.ResetUnsignedWarningMessages();
            ApplicableTeeth.ForEach(SetNecessaryFlagsForOtherProcessors);

            ScanAbutmentScanUpdateService.UpdateScanAbutmentScanUsedMarkers(ApplicableTeeth);
        }

        //==============================================================================
        //  Prepare
        //==============================================================================
        public override void PrepareAction()
        {
            base.PrepareAction();
            // The cleanup runs on each tooth before scan extractions are reverted.
            ApplicableTeeth.ForEach(RemoveObsoletePartsFromTooth);
            ScanAbutmentScanUpdateService.UndoExtractions(ApplicableTeeth);

            // The backup is taken only once, so a second prepare does not overwrite the original
            // configs with ones this processor already changed.
            if (_implantConfigBackups == null)
            {
                _implantConfigBackups = ApplicableTeeth.ToDictionary(tooth => tooth, tooth => tooth.ImplantConfig);
            }
        }

        //==============================================================================
        //  Undo
        //==============================================================================
        public override void UndoAction()
        {
            base.UndoAction();
            // Restores the snapshotted configs after the base undo. With no snapshot this does
            // nothing.
            _implantConfigBackups?.ForEach(pair => pair.Key.ImplantConfig = pair.Value);
        }

        public override bool? IsApplicableTooth(Tooth tooth, List<Tooth>? tryTeeth, ref int toothPriority)
        {
            // Returns false to exclude a tooth. When no exclusion applies it returns null instead
            // of true.
            if (!ConfigService.AbutmentMarkerProcessorUseNewProcessor)
            {
                return false;
            }

            //If there are no Implants or None, exit directly.
            if ((ImplantLibrary.Entries != null && ImplantLibrary.Entries.Count <= 0) ||
                !tooth.HasValidToothNumber ||
                ForbiddenImplantTypes.Contains(tooth.ImplantType) ||
                tooth.ImplantTypeForManualScrewChannelDefinition)
            {
                return false;
            }

            //Set High Priority for Abutment Marker if no support is given. 
            var abutmentSupport = tooth[ToothPartType.ImplantAbutmentSupport];
            // Priority 0 applies when an abutment or bridge-bar support exists, otherwise
            // HighPriority. The priority is written even when a later check returns false.
            if (abutmentSupport != null || tooth[ToothPartType.ImplantBridgeBarSupport] != null)
            {
                toothPriority = 0;
            }
            else
            {
                toothPriority = HighPriority;
            }

            var markedAbutmentPart = tooth[MatchingPartType];
            // The tooth is excluded if its matching part carries a non-zero
            // "ImplantPartLoadedByImplantPositionXml" value. It is also excluded if its abutment
            // support was processed by the concrete screw-channel processor type.
            var value = markedAbutmentPart?.GetMeshData_Int("ImplantPartLoadedByImplantPositionXml");
            if (markedAbutmentPart != null && value.GetValueOrDefault(0) != 0
                || (abutmentSupport?.GetProcessorsUsed(DentalProcessorFactoryService.GetConcreteTypeOfProcessor<ISetScrewChannelProcessor>(true)) ?? false))
            {
                //Abutment already found
                //Abutment supports used to fulfill this function
                //cannot be determined at this stage
                return false;
            }

            //no marker matching with planning implants yet
            if (tooth[ToothPartType.ImplantPlanning] != null)
            {
                // With a planning implant present, the tooth is excluded in planning mode, when
                // the config disallows matching with an existing planning implant, or when there
                // is no screw channel.
                if (ConfigService.ImplantPlanningMode || !ConfigService.AbutmentMatchingAllowedWithExistingPlanningImplant || tooth[ToothPartType.ScrewChannel] == null)
                {
                    return false;
                }
            }
            return null;
        }

        public override ImplantTypeCollection GetForbiddenImplantTypes() => new(ImplantType.RBType_Implant, ImplantType.RBType_NonFunctional);

        /// <summary>
        /// Library part types minus the abutment supports; LoadNecessaryLibraryParts loads exactly
        /// these. The supports come from the matching itself.
        /// </summary>
        public ToothPartTypeCollection AdditionalPartsToLoadOnAccept { get { return ToothPartTypeCollection.ImplantPartsToLoadFromLibrary.Minus(ToothPartTypeCollection.AbutmentSupports); } }

        public override ToothPartTypeCollection GetModifiedParts()
        {
            // Covers the matching part, the rotational lock, markers from other matchers and all
            // library-loaded implant parts.
            return (new ToothPartTypeCollection(MatchingPartType, ToothPartType.ImplantRotationalLock, ToothPartType.MarkerPlacedByImplantMatchingProcessor))
                .Join(ToothPartTypeCollection.ImplantPartsToLoadFromLibrary);
        }

        public override ToothPartTypeCollection GetModifiedPartsIndirectly()
        {
            return new(ToothPartType.ScrewChannel, ToothPartType.BARSUPPORT, ToothPartType.ABUTMENTSUPPORT);
        }

        public override ToothPartTypeCollection GetInputParts()
        {
            // Input parts are the indirectly modified types plus the jaw scan.
            return GetModifiedPartsIndirectly().Join(ToothPartType.JawScan);
        }

        public override ToothPartTypeCollection GetForbiddenParts()
        {
            // Merged parts and the articulator are always forbidden. AbutmentBottom is forbidden
            // too unless the config allows an existing abutment bottom.
            var baseValue = ToothPartTypeCollection.MergedParts.Join(ToothPartType.ARTICULATOR);
            if (!ConfigService.AllowWithExistingAbutmentBottom)
            {
                return baseValue.Join(ToothPartType.AbutmentBottom);
            }
            return baseValue;
        }

        private ToothPartType MatchingPartType => ToothPartType.ImplantLibraryPartLoadedByAbutmentMarkerProcessor;

        /// <summary>
        /// Accepting a Marker Matching also loads the corresponding components from their respective Implant Config
        /// </summary>
        private List<ToothPart> LoadNecessaryLibraryParts(MarkerMatchingForToothModel model)
        {
            // Any part type for which the service returns null is simply left out of the result.
            if (model.SelectedImplantConfig == null)
            {
                throw new Exception("Implant config should be selected at this point.");
            }
            List<ToothPart> result = new();
            foreach (var type in AdditionalPartsToLoadOnAccept)
            {
                var loadedPart = LoadPartsService.LoadImplantPart(model.SelectedImplantConfig, GetScene(), type);
                if (loadedPart != null)
                {
                    result.Add(loadedPart);
                }
            }
            return result;
        }

        private void ApplyRegistrationToParts(Matrix4 matrix, List<ToothPart> loadedParts)
        {
            // This replaces each part's matrix outright rather than composing it with the existing
            // one.
            loadedParts.ForEach(part => part.MatrixToWorld = matrix);
        }

        private void RemoveDisposedParts(Tooth currentTooth)
        {
            // The loop works on a copy because removing parts while enumerating Parts itself would
            // change the collection being iterated.
            foreach (var part in currentTooth.Parts.ToList())
            {
                if (part.IsDisposedViewerObject)
                {
                    currentTooth.RemovePart(part);
                }
            }
        }

        /// <summary>
        /// Adjusts the implant type of the tooth to the library type of its selected implant config.
        /// A jaw bridge library requires the existing implant type, an abutment library must not keep it.
        /// </summary>
        private void ReassignImplantTypeIfNecessary(Tooth currentTooth)
        {
            ImplantType currentToothImplantType = currentTooth.ImplantType;
            // Forbidden types are only traced and left unchanged.
            if (ForbiddenImplantTypes.Contains(currentToothImplantType))
            {
                UIMessagingService.TraceAssert($"Tooth {currentTooth.ToothNumber} has unexpectedly been attributed {currentToothImplantType}");
                return;
            }
            // Relies on ImplantConfig being non-null, which FinalizeAction ensures before calling.
            // For example, a JawBridges library on an RBType_ImplantCroAda tooth becomes
            // RBType_Existing. An Abutments library on an RBType_Existing tooth becomes
            // RBType_ImplantCroAda. Every other combination keeps its type.
            ImplantLibraryType libraryType = currentTooth.ImplantConfig.SelectedLibraryEntry.LibraryType;
            switch (libraryType)
            {
                case ImplantLibraryType.Abutments:
                case ImplantLibraryType.JawBridges:
                    if (libraryType == ImplantLibraryType.JawBridges && currentToothImplantType != ImplantType.RBType_Existing)
                    {
                        //jaw library with existing implant in tooth: Assign ImplantType ExistingImplant
                        currentTooth.ImplantType = ImplantType.RBType_Existing;
                    }
                    else if (libraryType == ImplantLibraryType.Abutments && currentToothImplantType == ImplantType.RBType_Existing)
                    {
                        //Type ExistingImplant can only be achieved by the Jaw-Bridge-Library, thus another type has to be assigned
                        currentTooth.ImplantType = ImplantType.RBType_ImplantCroAda;
                    }
                    break;

                default:
                    // Other library types only produce a trace; the implant type stays as it is.
                    UIMessagingService.TraceAssert($"Tooth {currentTooth.ToothNumber} has unexpectedly been attributed an implant config of type {libraryType}");
                    break;
            }
        }

        private void SetNecessaryFlagsForOtherProcessors(Tooth tooth)
        {
            var abutmentBottomPart = tooth[ToothPartType.AbutmentBottom];
            if (abutmentBottomPart != null)
            {
                // These mesh flags, set to 1, signal other processors to redo the abutment-bottom
                // design and the freeform minimum-thickness update.
                abutmentBottomPart.SetMeshData_Int("AbutmentBottomNeedsDesignUpdate", 1);
                abutmentBottomPart.SetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate", 1);
            }
            var scanAbutmentPart = tooth[ToothPartType.ImplantScanAbutment];
            if (scanAbutmentPart != null)
            {
                scanAbutmentPart.SetMeshData_Int("FreeformProcessorRequiresMinThicknessUpdate", 1);
            }
        }

        private void RemoveObsoletePartsFromTooth(Tooth tooth)
        {
            //Remove markers that have been placed by other matchers
            tooth.RemovePartByType(ToothPartType.MarkerPlacedByImplantMatchingProcessor);
            //Remove the matching part if it does not belong to the library of the current implant config
            var implantConfig = tooth.ImplantConfig;
            // The library check runs only when the tooth has a config. Without one, the matching
            // part is kept.
            if (implantConfig != null)
            {
                var abutmentPart = tooth.GetPartByType(MatchingPartType);
                if (abutmentPart != null)
                {
                    var assignedToLibraryMarker = LibraryMeshService.VerifyThatToothPartBelongsToLibrary(abutmentPart, implantConfig);
                    // A null verification result counts as not belonging, so the part is removed.
                    if (!assignedToLibraryMarker.GetValueOrDefault(false))
                    {
                        tooth.RemovePart(abutmentPart);
                    }
                }
            }
        }
    }
}
