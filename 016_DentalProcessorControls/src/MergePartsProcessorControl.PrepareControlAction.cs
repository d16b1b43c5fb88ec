/*
 * Prepares the merge-parts step before any merge runs. It first runs a chain of checks on the
 * applicable teeth: write access, open screw-hole designs, abutment update flags, design limits,
 * tooth scaling, remaining minimum-thickness errors, bridge direction, unadapted additional scans,
 * substructure-scan availability and thimble crowns without virtual gingiva. Most of these checks
 * end preparation by throwing StopProcessorControlWithoutErrorException. After undo backups are
 * stored, the method sets up the panels and buttons. It derives the laser-melting checkbox state
 * from the shared fields SLMRequired and SLMimpossible and the locals showSLMCheckbox and
 * MergeMeshesForMillingForbidden, and deletes merged parts that are older than their sources. It
 * then either runs the merge inline for wizard auto-proceed or calls Start(), and finally
 * refreshes the remaining buttons.
 */
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessorControls.ImplantPlanning.UtilityTools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace DentalProcessorControls
{
    /// <summary>   MergeParts processor control. </summary>
    public partial class MergePartsProcessorControl : IProcessorControl, INextStepOption
    {
        /// <summary>   Sets up control elements (if anything) for MergePartsProcessor. </summary>
        private async void OnPrepareControlActionAsync()
        {
            // The surgical-guide block runs only in implant planning mode with drill guide
            // support. PrepareAction is called on a SurgicalGuideMergePartsProcessor before its
            // IsFixationGuideCase is read on the next lines.
            if (DentalData.Config.ApplicationSettings.ImplantPlanningMode && DentalProcessors.DentalProcessorDLL.DrillGuideSupported)
            {
                if (this.m_processor is SurgicalGuideMergePartsProcessor)
                {
                    m_processor.PrepareAction();
                }
                // Evaluates to false for any processor that is not a
                // SurgicalGuideMergePartsProcessor. In that case the clear button gets the
                // surgical-guide wording rather than the fixation-guide wording.
                var isFixationCase = this.m_processor is SurgicalGuideMergePartsProcessor && (this.m_processor as SurgicalGuideMergePartsProcessor).IsFixationGuideCase;
                buttonClearExisting.Content = isFixationCase ? ConfigBase.Translation["DentalProcessors.SurgicalGuideMergeFixationGuideProcessor.RemoveMergedFixationGuide"] : ConfigBase.Translation["DentalProcessors.SurgicalGuideMergePartsProcessor.RemoveMergedSurgicalGuide"];
            }

            // The write-access check is skipped when there is no jaw or when output writing is
            // disabled. A failed check ends preparation silently.
            if (GetJaw() != null && DentalBaseDotNet.Viewer.CustomerDisableOutputWriting == false)
            {
                if (!GetJaw().ProjectDirSetCurrentDirectoryToCheckWriteAccess(true))
                {
                    throw new StopProcessorControlWithoutErrorException();
                }
            }

            //If we have a nesting production processor from the wizard start pre-calculating material block libraries if they're not already loaded
            if (DentalData.Config.ApplicationSettings.NestingProductionProcessorInWizard && DentalData.Config.ApplicationSettings.NestingProductionProcessorInWizardThenUseAsProductionInMergeParts)
            {
                // Background loading of the material block library starts only when three things
                // hold: at least one applicable tooth is a nested zirconia block or CoCr plate,
                // nesting is supported, and either the library or the queue is still null.
                if (m_processor.Teeth.Any(t => t.ReconstructionType == ReconstructionType.NestedZirkonBlock || t.ReconstructionType == ReconstructionType.NestedCoCrPlate))
                {
                    if (DentalProcessors.DentalProcessorDLL.NestingSupported)
                    {
                        if (NestingProcessor.g_MaterialBlockLibrary == null || NestingProcessor.g_NestingQueue == null)
                        {
                            NestingProcessor.InitMaterialBlockLibraryInBackground();
                        }
                    }
                }
            }

            // Runs before the first use of ApplicableTeeth below, so every later check also sees
            // the connected teeth that this call adds.
            m_processor.AddPossiblyApplicableConnectedTeeth();

            //check if there are parts available that are suitable for merge check function GetApplicableTeeth()
            using (var processor = new ScrewHoleDesignProcessor())
            {
                // The screw-hole processor is fed this processor's applicable teeth and filters
                // them with its own GetApplicableTeeth. If any filtered tooth still carries a
                // ScrewHole part, the first such tooth is named in the notification and
                // preparation stops.
                processor.Teeth = m_processor.ApplicableTeeth;
                var teeth = processor.GetApplicableTeeth(processor.Teeth);

                const int f_AnyEvenNumber = 2;
                var requiredScrewHoleEnum = new List<int> { f_AnyEvenNumber, f_AnyEvenNumber };
                // The property pattern binds the first tooth that has a ScrewHole part. A null or
                // empty list skips the notification.
                if (teeth != null && teeth.Count > 0 && teeth.FirstOrDefault(t => t[ToothPartType.ScrewHole] != null) is { } screwHoleTooth)
                {
                    DentalGUIHelper.SolverenNotification.Show($"{ConfigBase.Translation["ScrewHoleDesignRequiredForSomeTooth"]} ({ConfigBase.Translation["ToothNo"]} {screwHoleTooth.ToothNumberForDisplay})",
                        Title);
                    throw new StopProcessorControlWithoutErrorException();
                }
            }

            // Input dependent of mode
            List<Tooth> toothsAbutmentBottomNeedsUpdate = new List<Tooth>();
            // Collects every tooth whose abutment carries a positive AbutmentSupportNeedsUpdate
            // value or whose adapted abutment carries a positive AbutmentBottomNeedsDesignUpdate
            // value. A missing value counts as 0. The continue keeps a tooth that has both flags
            // from being added twice.
            foreach (var tooth in m_processor.ApplicableTeeth)
            {
                if (tooth[ToothPartType.Abutment] is { } abutment && abutment.GetMeshData_Int("AbutmentSupportNeedsUpdate").GetValueOrDefault() > 0)
                {
                    toothsAbutmentBottomNeedsUpdate.Add(tooth);
                    continue;
                }
                if (tooth[ToothPartType.AbutmentAdapted] is { } AbutmentAdapted && AbutmentAdapted.GetMeshData_Int("AbutmentBottomNeedsDesignUpdate").GetValueOrDefault() > 0)
                {
                    toothsAbutmentBottomNeedsUpdate.Add(tooth);
                }
            }

            // All flagged teeth are listed in a single warning, and then preparation stops.
            if (toothsAbutmentBottomNeedsUpdate.Count > 0)
            {
                SolverenMessageBox.Show(ConfigBase.Translation["AbutmentBottomNeedsDesignUpdateWarningMessage"] + " (" + ConfigBase.Translation["ToothNo"] + " " + ToothList.ToothNumbersForDisplay(toothsAbutmentBottomNeedsUpdate) + ")",
                    ConfigBase.Translation[Title], MessageBoxButton.OK, MessageBoxImage.Warning);
                throw new StopProcessorControlWithoutErrorException();
            }

            // This predicate is handed to the design-limit validator. For a tooth with an opposite
            // tooth, it tests that opposite tooth's collision-volume part, falling back to the
            // part itself when there is none. It returns false for a null part or for a removed
            // collision volume.
            Func<ToothPart, bool> callback = toothPart =>
            {
                var toothPartToTest = toothPart;
                // A null toothPart fails the pattern, leaves toothPartToTest null and makes the
                // predicate return false.
                if (toothPart is { Tooth: not null } && toothPart.Tooth.HasOppositeTooth)
                    toothPartToTest = toothPart.Tooth.OppositeTooth[ToothPartTypeCollection.CollisionVolumes] ?? toothPart;
                return toothPartToTest != null && !(toothPartToTest.IsRemoved && ToothPartTypeCollection.CollisionVolumes.Contains(toothPartToTest.PartType));
            };

            // Any non-empty result stops preparation. This method shows no message of its own
            // here.
            if (AbutmentDesignLimitValidator.ValidateAbutmentDesignLimitsAndShowErrorsDirectly(m_processor.ApplicableTeeth, callback, Title).Count > 0)
            {
                throw new StopProcessorControlWithoutErrorException();
            }

            if (DentalData.Config.ApplicationSettings.TotalProsthesisProstheticToothScalingDetectionBeforeMerge)
            {
                // A null result and a non-empty list both stop preparation. Only an empty list
                // lets the merge continue.
                var teethRessourceRemoved = ProstheticToothSet.CheckOrFixWrongToothScaling(m_processor.ApplicableTeeth);
                if (teethRessourceRemoved == null || teethRessourceRemoved.Count > 0)
                    throw new StopProcessorControlWithoutErrorException();
            }

            // Gathers the stored remaining-error messages of every input part and every part to
            // modify. The union and Distinct ensure that a part appearing in both lists is
            // reported once.
            if (DentalData.Config.ApplicationSettings.MinThicknessShowWarningOnRemainingError)
            {
                var remainingMinThicknessViolations = "";
                // The hourglass is held only while the parts are scanned, and is released before
                // any message box appears.
                using (new DentalBaseDotNet.HourGlassHolder())
                {
                    foreach (var part in m_processor.GetAllPartsForInput(false).Union(m_processor.GetAllPartsToModify(false)).Distinct())
                    {
                        if (part.GetMeshData_Double("MinThicknessLastAssureThicknessRemainingError").HasValue)
                        {
                            var remainingMinThicknessViolation = MinThicknessMarkerMaker.GetLastAssureThicknessErrorMessageRemainingMinThicknessViolationOfPartIfAboveThreshold(part);
                            if (!string.IsNullOrWhiteSpace(remainingMinThicknessViolation))
                            {
                                // The skip rule applies only to parts that belong to one tooth.
                                // Multi-tooth parts are always reported.
                                if (part.Teeth.Count == 1)
                                {
                                    var toothOfPart = part.Tooth;
                                    if ((ToothPartTypeCollection.ReducedParts.Contains(part.PartType) && ToothPartTypeCollection.AnatomicParts.Contains(part.PartType)) ||
                                       ((ToothPartTypeCollection.AnatomicParts.Contains(part.PartType) || ToothPartTypeCollection.ReducedParts.Contains(part.PartType)) &&
                                         (!ToothPartTypeCollection.WaxupsReducedFirst.Contains(part.PartType) && toothOfPart.GetAllPartsByType(ToothPartTypeCollection.WaxupsReducedFirst).Count > 0)) ||
                                       ToothPartTypeCollection.Pontics.Contains(part.PartType)) //do not warn because then the reduced copy above will issue a warning anyways
                                        continue;
                                }
                                // Each message is placed on its own line, so the box and the
                                // session event below show one violation per line.
                                remainingMinThicknessViolations += remainingMinThicknessViolation + Environment.NewLine;
                            }
                        }
                    }
                }
                if (!string.IsNullOrWhiteSpace(remainingMinThicknessViolations))
                {
                    // The event is logged before any user decision. In AutoRun with crash
                    // reporting enabled, the violations become a ToothProcessorException instead
                    // of a dialog.
                    DentalConfig.ErrorReporting.AddSessionEvent("RemainingMinThicknessViolationOccuredInMerge: " + remainingMinThicknessViolations);
                    if (DentalData.Config.ApplicationSettings.AutoRun && DentalData.Config.ApplicationSettings.AutoRunReportProcessorExceptionsAsCrashReports)
                        throw new ToothProcessorException("RemainingMinThicknessViolationOccuredInMerge: " + remainingMinThicknessViolations, true); //convert to crash report to investigate, because it should not have happened
                    // A hard block shows only OK with the Hand icon and always stops. Otherwise,
                    // Cancel stops, while OK logs the ignored violations on one line with line
                    // breaks removed and lets preparation continue.
                    var hardBlock = DentalData.Config.ApplicationSettings.MinThicknessShowWarningOnRemainingErrorIsHardBlock;
                    var result = SolverenMessageBox.Show(remainingMinThicknessViolations, ConfigBase.Translation["RemainingMinThicknessViolationOccuredInMerge"],
                        hardBlock ? MessageBoxButton.OK : MessageBoxButton.OKCancel,
                        hardBlock ? MessageBoxImage.Hand : MessageBoxImage.Warning);
                    if (result == MessageBoxResult.Cancel || hardBlock)
                        throw new StopProcessorControlWithoutErrorException();
                    DentalConfig.ErrorReporting.AddSessionEvent("AssureMinimumThicknessRemaingErrorIgnored(" + remainingMinThicknessViolations.Replace(Environment.NewLine, "") + ")");
                }
            }

            // Test Bridge lengths
            if (!ConnectorProcessor.CheckBridgeInsertionDirectionForMillingAndShowError(ToothSorter.FindBridges(m_processor.ApplicableTeeth)))
            {
                // Preparation stops whenever the milling insertion-direction check of the found
                // bridges returns false.
                throw new StopProcessorControlWithoutErrorException();
            }

            //Implant type constraints
            if (ConnectorProcessor.FindTeethWithConnectorConstraintsConnectedTo(m_processor.ApplicableTeeth).Count() > 0 || ConnectorProcessor.FindTeethWithBridgeUnitConstraintsConnectedTo(m_processor.ApplicableTeeth).Count() > 0)
            {
                // Waxups connectors can be full length (<WaxupFullLengthConnectorCase>) or not full length:
                var isFullLength = GetJaw().AllPartsOfTypes(ToothPartTypeCollection.WaxupsReducedFirst).Count > 0 || m_processor.ApplicableTeeth.Any(t => t.ReconstructionType == ReconstructionType.WaxupFullLengthConnectorCase) || DentalData.Config.ApplicationSettings.BridgeConstraintsAlwaysUseSamplingCheckForMergedMeshes;
                // The length check below is skipped in the full-length case. That case holds when
                // the jaw has any WaxupsReducedFirst part, when any applicable tooth is a
                // WaxupFullLengthConnectorCase, or when the setting forces sampling checks on
                // merged meshes.
                if (!isFullLength)
                {
                    // Lengths are checked outside the wizard, or when the constraint is a hard
                    // block, or when the user has placed no connector arches.
                    if (!IsInsideWizard || DentalData.Config.ApplicationSettings.BridgeConnectorSizeAndArcLengthIsHardBlock || GetJaw().AllPartsOfType(ToothPartType.ConnectorArchesPlacedByUser).Count == 0)
                    {
                        if (DentalData.Config.ApplicationSettings.BridgeConnectorVisualizeLengths)
                        {
                            // The visualization covers the bridges of the whole jaw, while the
                            // validation below uses only the applicable teeth.
                            ConnectorProcessorControl.VisualizeBridgeLengths(GetScene(), ConnectorProcessor.FindBridgesJoinedByVirtualGingivaOrConnectors(GetJaw().Teeth), BridgeLenghtViewerObjects, BridgeLengthSplineObjects);
                        }
                        var found = ConnectorProcessor.FindBridgesJoinedByVirtualGingivaOrConnectors(m_processor.ApplicableTeeth);
                        var list = new List<ConnectorProcessor.BridgeWithLength>();
                        foreach (var group in found)
                            list.AddRange(ConnectorProcessor.CalculateBridgeLengths(group, false));
                        // Bridge lengths are computed per found group, and the combined list is
                        // checked. The hard-block setting is passed through to decide how invalid
                        // constraints are treated.
                        ConnectorProcessorControl.FindBridgesWithInvalidConstraints(m_processor.ApplicableTeeth, list, true, DentalData.Config.ApplicationSettings.BridgeConnectorSizeAndArcLengthIsHardBlock, false, false);
                    }
                }
            }

            if (DentalData.Config.ApplicationSettings.ThimbleCrownAdaptGingivaAskUserAlsoInMergeParts)
            {
                // The thimble-crown gingiva question is asked here only when the setting enables
                // it in merge parts as well.
                ThimbleCrownSelectNextStepProcessorControl.AskThimbleCrownGingivaAdaptToCrownsQuestionAnswer(this);
            }

            // The undo backups are taken after all the checks that can stop, so a stopped
            // preparation stores none. They are also taken before the outdated merged parts are
            // removed further down.
            m_processor.UndoActionStoreBackup();
            m_processor.UndoActionStoreExtraProcessorsAppliedOfPartsInTeethThatAreNotModifiedParts();
            // Bite Splint Trimming
            if (IsBiteSplintToothCase)
            {
                // The trim checkbox becomes three-state. It is true or false when all bite-splint
                // teeth agree, and null when they differ or when there are none.
                this.panelBiteSplintToothTrimming.Visibility = Visibility.Visible;
                var applicableTeeth = m_processor.ApplicableTeeth.Where(t => t.ReconstructionType == ReconstructionType.BiteSplintWithOneFlatSideForMilling).ToList();
                bool? trimSpline = null;
                foreach (var tooth in applicableTeeth)
                {
                    var bottomTrimType = tooth.GetConstructionParamAsEnum(ConstructionParam.BiteSplintToothBottomTrimType, BiteSplintToothTrimBottomMode.Undefined);
                    if (bottomTrimType == BiteSplintToothTrimBottomMode.Undefined)
                        bottomTrimType = DentalData.Config.ApplicationSettings.BiteSplintToothTrimBySplineCurveDefault ? BiteSplintToothTrimBottomMode.SplineCurve : BiteSplintToothTrimBottomMode.Flat;
                    // An Undefined mode is first replaced by the configured default. Any mode
                    // whose value is above zero counts as curve trimming. For example, a Flat
                    // tooth followed by a SplineCurve tooth gives different trimCurve values, so
                    // trimSpline is reset to null and the loop ends.
                    var trimCurve = bottomTrimType > 0;
                    if (!trimSpline.HasValue)
                        trimSpline = trimCurve;
                    else if (trimSpline.Value != trimCurve)
                    {
                        trimSpline = null;
                        break;
                    }
                }
                cbBiteSplintToothTrimming.IsChecked = trimSpline;
                // The offset slider is configured from the margin parameter across all bite-splint
                // teeth.
                ConfigureValueSliderFromParam(applicableTeeth, ConstructionParam.BiteSplintToothMarginToTrim, this.slideBiteSplintToothTrimmingOffset, false);
            }
            else
            {
                this.panelBiteSplintToothTrimming.Visibility = Visibility.Collapsed;
            }
            if (!DentalProcessors.DentalProcessorDLL.ModelCreatorAllowed)
            {
                this.btnModelBuilder.Visibility = Visibility.Collapsed;
            }
            // The nesting button is hidden here. UpdateNestingButton near the end decides its
            // final visibility.
            this.btnNesting.Visibility = Visibility.Collapsed;

            //Do not apply suprastructure stuff to jaws where it is already applied:
            if (m_processor.m_SupraStructureAllowedForTheseParts != null)
            {
                // Suprastructure allowance left over from an earlier preparation is undone and
                // forgotten before a new processor is created. The field is cleared again at the
                // end of this method.
                AllowSuprastructureProcessor.UndoAllowedForTheseParts(m_processor.m_SupraStructureAllowedForTheseParts);
                m_processor.m_SupraStructureAllowedForTheseParts = null;
            }

            // This processor is built over the teeth of the whole jaw, not just this processor's
            // applicable teeth. With no applicable teeth, the suprastructure button is hidden.
            _allowSupraastructureProcessor = new AllowSuprastructureProcessor(){Teeth = GetJaw().Teeth};
            if (_allowSupraastructureProcessor.ApplicableTeeth.Count < 1)
            {

                btnSuprastructure.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (DentalData.Config.ApplicationSettings.MergePartsDesignSuprastructureRequired)
                {
                    btnDone.Visibility = Visibility.Collapsed;
                    // When a suprastructure design is required, the Done button is hidden and the
                    // next step is forced to suprastructure selection.
                    NextStep = NextStepOption.SuprastructureSelection;
                }

                //if endos implant type is selected at suprastructure processor, change button picture and inform user that and teeth are selected
                if (_allowSupraastructureProcessor.AreAllApplicableEndos())
                {
                    btnSuprastructure.KeywordIcon = "DentalProcessors.EndoDesignSuprastructure";
                }

                if (DentalData.Config.ApplicationSettings.MergePartsSubStructureLikeAbutmentsOnlyFirst)
                {
                    if (m_processor.MergeSubstructuresLikeAbutmentsOnlyCase != true)
                    {
                        // Switching to the substructure-only mode changes which teeth apply, so
                        // the cache is flushed to recompute ApplicableTeeth.
                        m_processor.MergeSubstructuresLikeAbutmentsOnlyCase = true;
                        m_processor.ApplicableTeethFlushCache();

                        if (m_processor.ApplicableTeeth.Count == 0)
                        {
                            // If the mode leaves no teeth, this is reported, the mode is reset to
                            // null and the cache is flushed again. This restores the full set of
                            // applicable teeth.
                            DentalConfig.ErrorReporting.HandleException(new Exception("MergePartsSubStructureLikeAbutmentsOnlyFirst lead to no applicable teeth"), true); //should not happen, better report as crash incase the config value is an oversight
                            m_processor.MergeSubstructuresLikeAbutmentsOnlyCase = null;
                            m_processor.ApplicableTeethFlushCache();
                        }
                    }
                }
            }

            // The exact type test excludes subclasses such as the surgical-guide processor. The
            // substructure-only case is also excluded.
            if (m_processor.GetType() == typeof(MergePartsProcessor)
                && m_processor.MergeSubstructuresLikeAbutmentsOnlyCase != true)
            {
                foreach (var tooth in m_processor.Teeth)
                {
                    ToothPart partAdditionalScan = tooth[ToothPartType.AdditionalScan];
                    // A tooth triggers the question when four things hold: its additional scan was
                    // produced by the merge-to-waxup or add/remove-mesh processor, it has no
                    // abutment scan of either kind, and it has an adapted non-abutment part or a
                    // pontic.
                    if (partAdditionalScan != null &&
                        (partAdditionalScan.GetProcessorsUsed(typeof(MergePartsToWaxupProcessor)) ||
                             partAdditionalScan.GetProcessorsUsed(typeof(AddRemoveMeshProcessor))) &&
                        tooth[ToothPartType.AbutmentScan] == null &&
                        tooth[ToothPartType.AbutmentScanSTLSupport] == null &&
                        tooth.GetPartByType(ToothPartTypeCollection.Adapted.Minus(ToothPartTypeCollection.AbutmentParts).Join(ToothPartTypeCollection.Pontics)) != null)
                    {
                        // Adapted waxup structure scan type without any abutment type based adapted/not adapted waxup structure scan but with other or no adap. wax structure scan teeth
                        var result = MultiMessageBox.Show(Title, ConfigBase.Translation["AdditionalWaxupScanNotAdaptedToTeethYet"] + " : " + Environment.NewLine + partAdditionalScan.Name, this.DentalCADWindow, "AdditionalWaxupScanNotAdaptedToTeethYet.MergeAnyways", "Cancel");
                        // Answer 0 (merge anyway) leaves the loop, so at most one question is
                        // asked. Any other answer stops preparation.
                        if (result == 0)
                        {
                            break;
                        }
                        throw new StopProcessorControlWithoutErrorException();
                    }
                }
            }

            if (DentalData.Config.ApplicationSettings.ImplantTypeSubstructurScanIsPrototype || DentalData.Config.ApplicationSettings.ImplantTypeSubstructurScanIsDisabled)
            {
                if (m_processor.ApplicableTeeth.Any(t => t.ReconstructionType == ReconstructionType.ImplantTypeSubstructureScan))
                {
                    // When the feature is disabled, the warning is still shown, but preparation
                    // always stops. When it is a prototype, preparation stops only if the warning
                    // call returns false.
                    if (!ToothProcessorException.ShowPrototypeWarningMessage(nameof(ConfigBase.Translation.FeatureDescriptionImplantTypeSubstructureScan), !DentalData.Config.ApplicationSettings.ImplantTypeSubstructurScanIsDisabled) || DentalData.Config.ApplicationSettings.ImplantTypeSubstructurScanIsDisabled)
                    {
                        throw new StopProcessorControlWithoutErrorException();
                    }
                }
            }

            //Check for thimble crowns without virtual gingiva
            var teethVoidVirtualGingiva = m_processor.ApplicableTeeth.Where(t => ThimbleCrownSelectNextStepProcessorControl.ThimbleCrownTypes.Contains(t.ReconstructionType) && t[ToothPartType.VirtualGingiva] == null).ToList();
            // The virtual-gingiva requirement for thimble crowns is not enforced in the
            // substructure-only case.
            if (teethVoidVirtualGingiva.Count > 0 && m_processor.MergeSubstructuresLikeAbutmentsOnlyCase != true)
            {
                DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation.StringFormat("ThimbleCrownRequiresVirtualGingiva", ToothList.ToothNumbersForDisplay(teethVoidVirtualGingiva)), Title, MessageBoxImage.Hand);
                throw new StopProcessorControlWithoutErrorException();
            }

            //preset visibility of waxup and reductiuon and if we are mergeing needed
            bool showSLMCheckbox = false;
            // Only the waxup and reduction parts among the parts to modify are considered for the
            // laser-melting default.
            var meshesToModify = m_processor.GetAllPartsToModify(false).Where(partA => (partA.PartType == ToothPartType.Waxup || partA.PartType == ToothPartType.Reduction)).ToList();
            // A reduction part counts here unless its tooth is one of the four full-denture or
            // overdenture bottom and bar types. A part without a tooth fails the pattern and does
            // not count.
            if (meshesToModify.Any(t => t.PartType == ToothPartType.Reduction && t.Tooth is { ReconstructionType: not ReconstructionType.FullDentureBridgeBottom and not ReconstructionType.FullDentureBridgeBottomMilling and not ReconstructionType.OverdentureBridgeBottomMilling and not ReconstructionType.OverdentureBar }))
            {
                // Such a reduction turns milling merge off and offers the laser-melting checkbox.
                m_processor.MergeMeshesForMilling = false;
                showSLMCheckbox = true;
            }

            if (DentalData.Config.ApplicationSettings.MergePartsPreferLaserMelting)
            {
                showSLMCheckbox = true;
            }

            //SLM for Forced perscribed types
            var MergeMeshesForMillingForbidden = false;

            // Because && binds tighter than ||, the first condition reads as follows. Either there
            // is a quad cement margin extension without either abutment scan, or the tooth is a
            // thimble crown for abutment reconstruction.
            foreach (Tooth tooth_loopvariable in m_processor.ApplicableTeeth)
            {
                Tooth tooth = tooth_loopvariable;
                if ((tooth[ToothPartType.AbutmentQuadCementMarginExtension] != null) && tooth[ToothPartType.AbutmentScan] == null && tooth[ToothPartType.AbutmentScanSTLSupport] == null || tooth.ReconstructionType == ReconstructionType.ThimbleCrownForAbutmentReconstruction)
                    SLMRequired = true;

                if (tooth.ReconstructionType == ReconstructionType.ThimbleCrownForAbutmentMill || tooth[ToothPartType.GingivaForBridgeConnector] != null)
                    SLMRequired = true;
            }

            // Surgical guides always use laser melting, and the checkbox is hidden so it cannot be
            // changed.
            if (m_processor is SurgicalGuideMergePartsProcessor)
            {
                SLMRequired = true;
                checkBoxForSLM.Visibility = Visibility.Collapsed;
            }

            foreach (var tooth in m_processor.ApplicableTeeth)
            {
                try
                {
                    // The construction parameter is a double, so it is rounded before being cast
                    // to the enum. Any exception for a tooth is swallowed by the catch below, and
                    // the loop moves on to the next tooth.
                    var SLMforbidden = (MergePartsSuitableForPrinting) Math.Round(tooth.GetConstructionParam(ConstructionParam.MergePartsSuitableForPrinting));
                    //if :SUP use implant material available:
                    if (SLMforbidden == MergePartsSuitableForPrinting.Undefined && tooth[ToothPartType.ImplantBlockMaterialBody] != null && tooth.GetConstructionParam(ConstructionParam.ImplantMaterialID) > 0)
                    {
                        var prostheticMonoblockMode = default(ProstheticMonoblockMode);
                        // An Undefined setting on a tooth with an implant material block is turned
                        // into Forbidden when this processor affects a monoblock that has a waxup
                        // on top.
                        if (m_processor.IsProstheticMonoblockAffectedInToothByThisProcesor(tooth, ref prostheticMonoblockMode) == true)
                        {
                            if (prostheticMonoblockMode == ProstheticMonoblockMode.ToBeGeneratedWithWaxupOnTop || prostheticMonoblockMode == ProstheticMonoblockMode.ExistsWithWaxupOnTop)
                            {
                                //superstructure resides on a monoblock with waxup on top => printing is forbidden
                                SLMforbidden = MergePartsSuitableForPrinting.Forbidden;
                            }
                        }
                    }
                    // When printing is forbidden while laser melting is already required, the
                    // conflict is reported and the loop ends. In that case, none of the forbidding
                    // flags below are set.
                    if (SLMforbidden == MergePartsSuitableForPrinting.Forbidden)
                    {
                        if (SLMRequired)
                        {
                            DentalConfig.ErrorReporting.HandleException(new Exception("Error: Mismatch between ConstructionParam.MergePartsSuitableForPrinting.Forbidden ans SLMRequired"), false); //better report as crash incase the config value is an oversight
                            break;
                        }
                        // A forbidden tooth hides the checkbox and sets
                        // MergeMeshesForMillingForbidden. This later drives the disabled-checkbox
                        // branch of the final decision.
                        SLMimpossible = true;
                        showSLMCheckbox = false;
                        MergeMeshesForMillingForbidden = true;
                    }
                    else if (SLMforbidden == MergePartsSuitableForPrinting.Allowed)
                    {
                        showSLMCheckbox = true;
                    }
                    else if (SLMforbidden == MergePartsSuitableForPrinting.Required)
                    {
                        // Required both shows the checkbox and makes laser melting mandatory.
                        showSLMCheckbox = true;
                        SLMRequired = true;
                    }
                }
                catch
                {
                }
            }

            panelSaveAdditionalEnlargedPart.Visibility = Visibility.Collapsed;
            if (DentalData.Config.ApplicationSettings.SaveAdditionalEnlargedPartScaleFactorAllowed)
            {
                foreach (var tooth in m_processor.ApplicableTeeth)
                {
                    // The first tooth with a scaling factor of zero or more, and not NaN, decides
                    // this block. The loop then ends. Laser melting becomes required even when the
                    // panel stays hidden.
                    var scalingFactor = tooth.GetConstructionParam(ConstructionParam.MergePartEnlargedPartScaling);
                    if (scalingFactor >= 0 && !double.IsNaN(scalingFactor))
                    {
                        if (DentalData.Config.ApplicationSettings.SaveAdditionalEnlargedPartShowInMergedParts)
                        {
                            ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.MergePartEnlargedPartScaling, this.sliderSaveAdditionalEnlargedPartUpscalePrecentage, false);
                            ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.MergePartEnlargedPartBoundaryExtention, this.sliderSaveAdditionalEnlargedPartAdditionalBoundaryLength, false);
                            var change = this.sliderSaveAdditionalEnlargedPartUpscalePrecentage.Value;
                            // A null upscale value counts as 1, which enables the boundary slider.
                            // Only a value of zero or less disables it.
                            if (change.GetValueOrDefault(1) <= 0)
                                this.sliderSaveAdditionalEnlargedPartAdditionalBoundaryLength.IsEnabled = false;
                            else
                                this.sliderSaveAdditionalEnlargedPartAdditionalBoundaryLength.IsEnabled = true;
                            this.panelSaveAdditionalEnlargedPart.Visibility = Visibility.Visible;
                        }
                        this.SLMRequired = true;
                        break;
                    }
                }
            }


            //Force adhesive bridge partss to be printed using SLM:
            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                // Slot-in connector thimble crowns offer the checkbox unless milling merge is
                // forbidden.
                if (ReconstructionType.ThimbleCrownForSlotInConnectorReconstructedInsteadOfTCTi == tooth.ReconstructionType ||
                    ReconstructionType.ThimbleCrownForSlotInConnectorReconstructedInsteadOfTCZi == tooth.ReconstructionType)
                {
                    if (!MergeMeshesForMillingForbidden)
                        showSLMCheckbox = true;
                }

                // By precedence, this condition covers any tooth that is neither a joint bridge
                // nor a pontic, plus pontic bars and vaults. The first such tooth without an
                // implant material ends the loop, and it shows the checkbox only when milling
                // merge is not forbidden.
                if (tooth.ReconstructionType != ReconstructionType.JointBridge &&
                !ReconstructionTypeCollection.Pontics.Contains(tooth.ReconstructionType) ||
                tooth.ReconstructionType == ReconstructionType.PonticBar ||
                tooth.ReconstructionType == ReconstructionType.PonticVault)
                    if (tooth.GetConstructionParam(ConstructionParam.ImplantMaterialID) == 0)
                    {
                        if (MergeMeshesForMillingForbidden == true)
                            break;
                        else
                        {
                            showSLMCheckbox = true;
                            break;
                        }
                    }
            }

            this.AcceptEnabled = false;

            // From here on, SLMimpossible is set only by the debugging setting below. A forbidden
            // tooth still reaches the final decision through MergeMeshesForMillingForbidden.
            this.SLMimpossible = false;
            //tooth-parts anliegend an attachments muessen geslmt werden
            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                if (tooth.ReconstructionType == ReconstructionType.AttachmentForInliner)
                {
                    var toothPartAttachmentBolt = tooth[ToothPartType.AttachmentBolt];
                    // An inliner attachment whose bolt part is of bolt type requires laser
                    // melting.
                    if (toothPartAttachmentBolt != null && LoadAttachmentProcessor.IsAttachmentBoltType(toothPartAttachmentBolt))
                    {
                        SLMRequired = true;
                    }
                }
            }

            //Check existing merged parts vs parts with newer timestamp
            var existingMergedPartsOutdated = new List<ToothPart>();
            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                var mergedParts = tooth.GetAllPartsByType(ToothPartTypeCollection.MergedParts);
                //Triggers sourceparts are newer than the merged parts checks but anatomic meshes always are replaced by the minthickness limiter and can be skipped
                if (mergedParts.Count > 0 && m_processor.DoNotMergeAgainWhenProcessorIsReattached != true)
                {
                    foreach (var partWithNewerTime in tooth.Parts)
                    {
                        // The candidate source parts are reconstruction parts that are not
                        // themselves merged parts and not parts saved without merging. Both cement
                        // margin extension types are excluded as well.
                        if (!ToothPartTypeCollection.MergedParts.Join(ToothPartTypeCollection.PartsThatAreSavedWithoutMerging).Contains(partWithNewerTime.PartType) && 
                            ToothPartTypeCollection.Reconstructions.Contains(partWithNewerTime.PartType) && 
                            partWithNewerTime.PartType != ToothPartType.AbutmentQuadCementMarginExtension &&
                            partWithNewerTime.PartType != ToothPartType.AbutmentOPCCementMarginExtension)
                        {
                            foreach (var mergedPart in mergedParts)
                            {
                                // A gingiva envelope merged part is compared only with crown
                                // envelopes and adapted abutments. Abutment substructure merged
                                // parts ignore anatomic parts and thimble crowns that are not
                                // pre-reduced.
                                if ((mergedPart.PartType != ToothPartType.GingivaEnvelope || partWithNewerTime.PartType == ToothPartType.CrownEnvelope || partWithNewerTime.PartType == ToothPartType.AbutmentAdapted) &&
                                    !(
                                        (
                                            mergedPart.PartType == ToothPartType.AbutmentSubstructureMergedFromAnatomyFinish || mergedPart.PartType == ToothPartType.AbutmentSubstructureMergedWithoutAnatomyFinish
                                        )
                                        &&
                                        (
                                            ToothPartTypeCollection.AnatomicParts.Contains(partWithNewerTime.PartType)
                                        || ((partWithNewerTime.PartType == ToothPartType.ThimbleCrownSimple || partWithNewerTime.PartType == ToothPartType.ThimbleCrownWaxupDirect) && DentalProcessors.LoadToothmodelProcessor.IsPrereducedThimbleCrown(partWithNewerTime) == false)
                                        )
                                    )
                                )
                                {
                                // An equal timestamp already counts as outdated. The Contains
                                // check keeps a merged part from being listed twice when several
                                // source parts are newer.
                                if (partWithNewerTime.LastChangedTIMEVALUE >= mergedPart.LastChangedTIMEVALUE && !existingMergedPartsOutdated.Contains(mergedPart))
                                    existingMergedPartsOutdated.Add(mergedPart);
                                }
                            }
                        }
                    }
                }
            }
            //Delete handling
            if (existingMergedPartsOutdated != null && existingMergedPartsOutdated.Count > 0)
            {
                //Ask:
                var partsFreeformMerged = new List<ToothPart>();
                // Parts that the processor always keeps are skipped. Freeform-merged parts are
                // held back for a separate question, and their names are collected for the
                // message.
                var partsOrdinaryMerge = new List<ToothPart>();
                var nameList = "";
                foreach (var part in existingMergedPartsOutdated)
                {
                    if (!m_processor.AlwaysKeepThisExistingMergedPart(part))
                    {
                        if (part.GetProcessorsUsed(typeof(FreeformMergedProcessor)))
                        {
                            partsFreeformMerged.Add(part);
                            nameList += part.Name + Environment.NewLine;
                        }
                        else
                        {
                            partsOrdinaryMerge.Add(part);
                        }
                    }
                }

                if (partsFreeformMerged.Count > 0)
                {
                    // The dialog offers three buttons. Button 0 adds the freeform parts to the
                    // deletion list. Button 1 keeps them, but the ordinary outdated parts are
                    // still deleted. Any other result stops preparation.
                    switch (MultiMessageBox.Show(ConfigBase.Translation["MergeParts.DeleteTheFollowingOutdatedMergedPartsThatWereFreeformMerged.Title"],
                        ConfigBase.Translation.StringFormat("MergeParts.DeleteTheFollowingOutdatedMergedPartsThatWereFreeformMerged.Description", nameList),
                        DentalCADWindow,
                        "MergeParts.DeleteTheFollowingOutdatedMergedPartsThatWereFreeformMerged.Yes",
                        "MergeParts.DeleteTheFollowingOutdatedMergedPartsThatWereFreeformMerged.No",
                        "MergeParts.DeleteTheFollowingOutdatedMergedPartsThatWereFreeformMerged.Cancel"))
                    {
                        case 0:
                            partsOrdinaryMerge.AddRange(partsFreeformMerged);
                            break;
                        case 1:
                            break;
                        default:
                            throw new StopProcessorControlWithoutErrorException();
                    }
                }
                //Do nessesary deletions
                if (partsOrdinaryMerge.Count > 0)
                {
                    // Deletion happens only after every question has been answered, so a cancel
                    // above leaves all merged parts in place.
                    RemoveMergedParts(partsOrdinaryMerge);
                }
            }

            // The debugging setting disables laser melting regardless of the teeth.
            if (DentalData.Config.ApplicationSettings.MergePartsLaserMeltingDisabledForDebugging)
                SLMimpossible = true;

            if (m_processor.ContainsToothToToothConnectors)
            {
                // Tooth-to-tooth connectors make laser melting mandatory.
                SLMRequired = true;
            }

            if (SLMimpossible || MergeMeshesForMillingForbidden)
            {
                // A required but forbidden combination is logged and shown as a conflict. In
                // either case, the checkbox is then disabled and unchecked, and milling merge is
                // forced on.
                if (SLMRequired && MergeMeshesForMillingForbidden)
                {
                    DentalConfig.ErrorReporting.AddSessionEvent("MergePartsSLMParameterConflictForbiddenByConstructionParam");
                    SolverenMessageBox.Show(ConfigBase.Translation[nameof(ConfigBase.Translation.MergePartsSLMParameterConflictForbiddenByConstructionParam)], Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                checkBoxForSLM.IsEnabled = false;
                checkBoxForSLM.IsChecked = false;
                m_processor.MergeMeshesForMilling = true;
            }
            else if (SLMRequired || showSLMCheckbox)
            {
                // The checkbox stays editable only when laser melting is optional. The handlers
                // are detached while it is checked in code, so the change logic runs once, through
                // the direct awaited call, rather than through the event as well.
                checkBoxForSLM.IsEnabled = !SLMRequired;
                checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                checkBoxForSLM.Unchecked -= checkBoxForSLM_changed;
                checkBoxForSLM.IsChecked = true;
                await HandleCheckBoxForSLM_changed();
                checkBoxForSLM.Checked += checkBoxForSLM_changed;
                checkBoxForSLM.Unchecked += checkBoxForSLM_changed;

                if (m_processor.MergeMeshesForMilling)
                {
                    // If milling merge is still on after the change handler has run, existing
                    // results are cleared. The call passes false when laser melting is required
                    // and null otherwise.
                    if (ClearExisting(SLMRequired ? false : null, true))
                    {
                        // The processor can become null while this method is awaiting or clearing,
                        // so the method returns before touching it.
                        if (m_processor == null)
                        {
                            return;
                        }
                        m_processor.MergeMeshesForMilling = false;
                    }
                    else
                    {
                        if (m_processor == null)
                        {
                            return;
                        }
                        // When clearing is declined, the checkbox is silently unchecked and the
                        // change logic is rerun, with the same detach and reattach sequence as
                        // above.
                        checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                        checkBoxForSLM.Unchecked -= checkBoxForSLM_changed;
                        checkBoxForSLM.IsChecked = false;
                        await HandleCheckBoxForSLM_changed();
                        checkBoxForSLM.Checked += checkBoxForSLM_changed;
                        checkBoxForSLM.Unchecked += checkBoxForSLM_changed;
                    }
                }
            }
            else
            {
                // When neither laser melting nor its checkbox applies, the checkbox is left
                // enabled.
                checkBoxForSLM.IsEnabled = true;
            }

            // Records whether a merge result existed before this preparation. This is used below
            // to avoid merging again on reattachment.
            m_MergingExistedBefore = m_processor != null && m_processor.GetAllPartsToModify(false).FirstOrDefault() != null;

            m_ToothPartsSetToInvisible = null;
            //default sets for the new processorobject
            this.SaveVisibilityFlags();
            this.ApplyDefaultVisibilites();

            updateButtonState();

            m_Timer = new DispatcherTimer();
            // Only the tick handler is attached here; the timer is not started in this method.
            m_Timer.Tick += new EventHandler(m_Timer_Tick);

            // Removing the handler before adding it keeps exactly one subscription if preparation
            // runs again on the same processor. Removing a handler that was never added has no
            // effect.
            m_processor.MergePartsProcessorStopped -= new MergePartsProcessorStoppedEvent(m_processor_MergePartsProcessorStopped);
            m_processor.MergePartsProcessorStopped += new MergePartsProcessorStoppedEvent(m_processor_MergePartsProcessorStopped);

            if (CorrectPlacementProcessor.FindBadPreformIntrusions(m_processor.ApplicableTeeth, true))
            {
                // Bad preform intrusions disable Start. This leads to the SLM problem panel
                // instead of any automatic merge below.
                buttonStart.IsEnabled = false;
            }
            // Init distance to antagonist visualization lock for bitesplint or other parts with design intersections that are allowed to perturb antagonist contact:
            if (this.GetJaw().AllPartsOfType(ToothPartType.ArticulatorResultData).Count > 0)
            {
                // This setting is a nullable bool. True enables the lock and false disables it,
                // while null falls back to the all-time jaw movement lock setting.
                var enableJawMovementLock = DentalData.Config.ApplicationSettings.MergePartsDistanceToAntagonistVisualizationLockForBiteSplintsAndOtherPartsThatIntentionallyIntersect == true
                                            || (DentalData.Config.ApplicationSettings.MergePartsDistanceToAntagonistVisualizationLockForBiteSplintsAndOtherPartsThatIntentionallyIntersect == null
                                                && DentalData.Config.ApplicationSettings.MergePartsJawMovementLockAllTime);
                // The lock is created only once, and only when the jaw has articulator result
                // values.
                if (enableJawMovementLock && m_DistanceToAntagonistVisualizationLockForBiteSplintsAndOtherPartsThatIntentionallyIntersect == null && this.GetJaw().ArticulatorResults != null && this.GetJaw().ArticulatorResults.Values != null)
                {
                    m_DistanceToAntagonistVisualizationLockForBiteSplintsAndOtherPartsThatIntentionallyIntersect = new DistanceToAntagonistVisualizationLock(true);
                }
            }

            if (buttonStart.IsEnabled)
            {
                // When a merge already existed and the processor must not merge again on
                // reattachment, nothing is started. Only the SLM panel is shown, if needed.
                if (m_MergingExistedBefore && m_processor.DoNotMergeAgainWhenProcessorIsReattached == true)
                {
                    SLMProblemShowPanelIfRequired();
                }
                else
                {
                    if (DentalData.Config.ApplicationSettings.MergedPartsAutoProceedToProduction &&
                        this.IsInsideWizard && DentalData.Config.ApplicationSettings.MergedPartsAutoProceedToProductionNoProgressBars)
                    {
                        // The inline run uses no worker thread and suppresses the stopped event.
                        // For that reason, the stopped handler is called explicitly after
                        // StartAction.
                        m_processor.NextRunWithoutThread = true;
                        m_processor.DoNotRaiseMergePartsProcessorStopped = true;
                        this.IsPrepareActionRunWithoutThreadRunning = true;
                        if (m_DistanceToAntagonistVisualizationLock == null)
                        {
                            m_DistanceToAntagonistVisualizationLock = new DistanceToAntagonistVisualizationLock(true);
                        }
                        if (m_JawMovementLock == null)
                        {
                            m_JawMovementLock = new DentalData.JawMovementLock();
                        }
                        ProcessorAsyncSettings.ShowBusyControlWhileRunning = true;
                        ProcessorAsyncSettings.KeepBusyControlActive = true;
                        // Either command-line switch, matched case-insensitively, turns off async
                        // execution for this run. The finally block restores it even when
                        // StartAction throws.
                        AsyncAwaitHelper.AsyncEnabled = !Environment.CommandLine.ToLowerInvariant().Contains("/MergePartsWithoutThread".ToLowerInvariant()) &&
                            !Environment.CommandLine.ToLowerInvariant().Contains("/MergePartsSingleThreaded".ToLowerInvariant());
                        try
                        {
                            try
                            {
                                await AsyncAwaitHelper.callFuncAsync(() => StartAction());
                            }
                            finally
                            {
                                if (AsyncAwaitHelper != null)
                                    AsyncAwaitHelper.AsyncEnabled = true;
                            }

                            // Dont want to show the jaw in mergeparts - because this is a internal step so inside the wizard/autorun and it may be the first time the jaw is shown
                            using (var preview = new DistanceToAntagonistVisualizationLock(true))
                            using (new DentalData.JawMovementLock())
                            {
                                // The stopped handling runs with the current run id while a
                                // preview lock and a jaw movement lock are held. Both locks are
                                // disposed afterwards.
                                await Handle_m_processor_MergePartsProcessorStopped(m_processor, this.myMergeRunId);
                                updateButtonState();
                            }
                        }
                        finally
                        {
                            // The busy control is released unless the control was terminated
                            // during the run.
                            if (AsyncAwaitHelper != null && Terminated == false)
                                ProcessorAsyncSettings.KeepBusyControlActive = false;
                        }
                    }
                    else
                    {
                        await Start();
                    }
                    // After Start or the inline run, the processor may be gone. Returning here
                    // skips the button updates below.
                    if (m_processor == null)
                    {
                        return;
                    }
                }
            }
            else
            {
                SLMProblemShowPanelIfRequired();
            }
            // Hiding the freeform merge button is allowed only once preparation has got this far.
            // The button updates then reflect the final state of the parts.
            _hideFreeformMergeButtonAllowed = true;
            UpdateFreeformMergeButton();
            UpdateModelBuilderButton();
            UpdateThimbleCrownButton();
            UpdateNestingButton();
            UpdatePartialFrameworkAndDesignOverdentureButton(true);

            if (this.IsSurgicalGuideMergePartsProcessor)
            {
                if (this.IsDualScanCase)
                {
                    // For dual-scan surgical guides, the fixation-guide selection control is
                    // subscribed to and shown with this processor, scene and jaw, and the tabs are
                    // then updated.
                    this.partsToMergeInFixationGuideSelectionControl.CreateFixationGuideChanged += new PartsToMergeInFixationGuideSelectionControl.CreateFixationGuideChangedEvent(partsToMergeInFixationGuideSelectionControl_CreateFixationGuideChanged);
                    this.partsToMergeInFixationGuideSelectionControl.InitAndShowWindow(this.Processor, this, this.GetScene(), this.GetJaw());
                    this.UpdateTabControl();
                }
            }
            // Marks preparation as finished. It is not reached when a check above throws or when
            // the processor has disappeared.
            _prepareControlActionFinished = true;

            // The suprastructure allowance reference is dropped once preparation is complete.
            m_processor.m_SupraStructureAllowedForTheseParts = null;
        }
    }
}
