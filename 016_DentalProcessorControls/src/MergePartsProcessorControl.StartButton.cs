/*
 * Runs the start sequence of the merge-parts control when the start button is clicked. It first
 * runs a long chain of pre-merge checks; most of them show a message and then end the sequence by
 * throwing StopProcessorControlWithoutErrorException. It then stores undo data, configures panels
 * and buttons, and uses the teeth to decide whether the merge must target laser melting
 * (SLMRequired), must target milling (domilling, SLMimpossible), or lets the user choose through
 * checkBoxForSLM. Merged parts older than the reconstruction parts they depend on are collected
 * and removed, and the user is asked first about freeform-merged ones. Finally it either runs
 * Prepare directly for automatic proceed-to-production or awaits Start, then refreshes the
 * remaining buttons if the processor still exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Messaging;
using DentalBaseDotNet;
using DentalConfig;
using DentalConfigControl;
using DentalData;
using DentalHelperLib;
using DentalGUIHelper;
using DentalProcessors;
using welnodor.Maintenance;
using DentalProcessors.Models.Interface;
using static DentalHelperLib.OutputForAutoTestSystemHelper;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for MergePartsProcessorControl.xaml
    /// </summary>
    public partial class MergePartsProcessorControl : IProcessorControl, INextStepOption
    {
        /// <summary>
        /// The order of steps matters: all blocking checks run before the undo backup is stored,
        /// and before any outdated merged part is removed or the merge is prepared. A check that
        /// throws therefore leaves the jaw unchanged apart from the early surgical-guide and cache
        /// steps.
        /// </summary>
        private async void buttonStart_clicked(object sender, EventArgs e)
        {
            // This branch runs only for the surgical-guide variant, and only when drill guides are
            // supported. It switches the clear button text to the guide wording, forces laser
            // melting and hides the SLM checkbox, so the user cannot choose milling.
            if (IsSurgicalGuideMergePartsProcessor && DentalProcessorDLL.DrillGuideSupported)
            {
                m_processor.PrepareAction();
                buttonClearExisting.Content = ConfigBase.Translation["DentalProcessors.SurgicalGuideMergePartsProcessor.RemoveMergedGuides"];
                SLMRequired = true;
                checkBoxForSLM.Visibility = Visibility.Collapsed;

                (DentalCADWindow as DentalCADWindow).CloseDicomViewer(); //always disable dicom viewer
                (m_processor as SurgicalGuideMergePartsProcessor).AlignCameraBeforeMerging();
            }

            // The write-access check is skipped when there is no jaw or when the customer has
            // disabled output writing. Otherwise the start stops if the project directory cannot
            // be made current with write access.
            if (GetJaw() != null && !Viewer.CustomerDisableOutputWriting)
            {
                if (!GetJaw().ProjectDirSetCurrentDirectoryToCheckWriteAccess(true))
                {
                    throw new StopProcessorControlWithoutErrorException();
                }
            }

            // The signature prefetch is started and not awaited, so it runs in the background
            // while the checks below continue.
            if (Config.ApplicationSettings.ConstructionInfoPrefetchVerifySignatureToAllowFastExportConstructionInfo)
            {
                Task t = ConstructionInfoFileWriter.PrefetchVerifySignatureToAllowFastExportConstructionInfoAsync(GetJaw(), null);
            }

            if (Config.ApplicationSettings.NestingProductionProcessorInWizard && Config.ApplicationSettings.NestingProductionProcessorInWizardThenUseAsProductionInMergeParts)
            {
                // The background initialization of the material block library runs only in three
                // cases together. Some tooth must already carry both a production blank part and a
                // production blank support part, nesting must be licensed, and either the library
                // or the queue must still be unset.
                if (m_processor.Teeth.Any(t => t.GetPartsOfTypes(ToothPartTypeCollection.ProductionBlankTypes).Count > 0 && t.GetPartsOfTypes(ToothPartTypeCollection.ProductionBlankSupportTypes).Count > 0)) //if already exists don't start it again (if user went back to dentalprocessorselector!
                {
                    if (DentalProcessorDLL.NestingSupported)
                    {
                        if (NestingProcessor.g_MaterialBlockLibrary == null || NestingProcessor.g_NestingQueue == null)
                        {
                            NestingProcessor.InitMaterialBlockLibraryInBackground();
                        }
                    }
                }
            }

            // This run's temporary caches are cleared first, and then connected teeth that may
            // apply are added. All later checks work on ApplicableTeeth as it stands after these
            // two calls.
            m_processor.ClearTemporaryCachesForThisProcessorControlRun();
            m_processor.AddPossiblyApplicableConnectedTeeth();

            // This check applies if an alignment object exists for either argument value. A null
            // license answer from GetValueOrDefault(false) counts as not allowed and stops the
            // start.
            if (ProductionBlankAlignment.GetProstheticProductionBlankAlignmentObject(GetJaw(), true) != null || ProductionBlankAlignment.GetProstheticProductionBlankAlignmentObject(GetJaw(), false) != null)
            {
                var producblank_support_allowed = ProductionBlankAlignment.IsProductionBlankAlignmentAllowedByLicense(true);
                if (!producblank_support_allowed.GetValueOrDefault(false)) //can passively ignore in license debug mode
                {
                    throw new StopProcessorControlWithoutErrorException();
                }
            }
            

            // The using block disposes the temporary screw-hole processor once the check is done.
            // Its teeth are set to the merge processor's applicable teeth, so only those are
            // tested.
            using (ScrewHoleDesignProcessor screwProcessor = new ScrewHoleDesignProcessor())
            {
                screwProcessor.Teeth = m_processor.ApplicableTeeth;
                List<Tooth> affectedTeeth = screwProcessor.GetApplicableTeeth(screwProcessor.Teeth);
                List<int> requiredScrewHoleEnum = new List<int> { (int)ScrewHoleDesignProcessor.ScrewHoleEnum.Screw, (int)ScrewHoleDesignProcessor.ScrewHoleEnum.Screw };
                // A tooth fails when its ScrewHole parameter is non-zero, is in the required list,
                // and the tooth has no ScrewHoleAxis part. Only the first failing tooth is named
                // in the notification. If affectedTeeth is null, the ?. yields null and the check
                // passes.
                var noScrewDesignAvailableTooth = affectedTeeth?.FirstOrDefault(t => t.GetConstructionParam(ConstructionParam.ScrewHole, false) != 0 && requiredScrewHoleEnum.Contains((int)t.GetConstructionParam(ConstructionParam.ScrewHole, false)) && (t[ToothPartType.ScrewHoleAxis] == null));
                if (noScrewDesignAvailableTooth != null)
                {
                    SolverenNotification.Show(DentalConfig.ConfigBase.Translation["ScrewHoleDesignRequiredForSomeTooth"] + " (" + ConfigBase.Translation["ToothNo"] + " " + noScrewDesignAvailableTooth.ToothNumberForDisplay + ")", Title);
                    throw new StopProcessorControlWithoutErrorException();
                }
            }

            var abutmentsWithInvalidSupport = new List<Tooth>();
            // A tooth is collected if its AbutmentSupport part flags "AbutmentSupportNeedsUpdate"
            // or its AbutmentBottom part flags "AbutmentBottomNeedsDesignUpdate", each as a value
            // above 0. A null flag does not count.
            foreach (var tooth in m_processor.ApplicableTeeth)
            {
                if (tooth[ToothPartType.AbutmentSupport] != null)
                {
                    var needsUpdatedSupport = tooth[ToothPartType.AbutmentSupport].GetMeshData_Int("AbutmentSupportNeedsUpdate");
                    if (needsUpdatedSupport > 0)
                    {
                        abutmentsWithInvalidSupport.Add(tooth);
                        // The continue keeps a tooth with both flags from being added twice to the
                        // list shown in the warning.
                        continue;
                    }
                }

                if (tooth[ToothPartType.AbutmentBottom] != null)
                {
                    var needsUpdatedDesign = tooth[ToothPartType.AbutmentBottom].GetMeshData_Int("AbutmentBottomNeedsDesignUpdate");
                    if (needsUpdatedDesign > 0)
                    {
                        abutmentsWithInvalidSupport.Add(tooth);
                    }
                }
            }

            // All collected teeth are listed in a single warning, and then the start stops, so the
            // user must update every listed abutment first.
            if (abutmentsWithInvalidSupport.Count > 0)
            {
                SolverenMessageBox.Show(DentalConfig.ConfigBase.Translation["AbutmentBottomNeedsDesignUpdateWarningMessage"] + " (" + ConfigBase.Translation["ToothNo"] + " " + ToothList.ToothNumbersForDisplay(abutmentsWithInvalidSupport) + ")",
                    ConfigBase.Translation[Title],MessageBoxButton.OK, MessageBoxImage.Warning);
                throw new StopProcessorControlWithoutErrorException();
            }

            // This predicate tells the validator which parts count as merged and saved now. Null
            // parts do not count, and neither do parts whose type lies in the Join of MergedParts
            // and PartsThatAreSavedWithoutMerging. Every other part counts.
            var checkValidityOfPartsThatWillBeMergedAndSavedNow = new Func<ToothPart, bool>(p =>
            {
                if (p == null)
                {
                    return false;
                }
                var normalNotMerged = ToothPartTypeCollection.MergedParts.Join(ToothPartTypeCollection.PartsThatAreSavedWithoutMerging);
                if (normalNotMerged.Contains(p.PartType))
                {
                   return false;
                }

                return true;
            });

            // The validator shows its errors itself. Any tooth it returns blocks the merge.
            var MergePartsForbiddenByAbutmentDesignLimitOfTeeth = AbutmentDesignLimitValidator.ValidateAbutmentDesignLimitsAndShowErrorsDirectly(m_processor.ApplicableTeeth, checkValidityOfPartsThatWillBeMergedAndSavedNow, Title);
            if (MergePartsForbiddenByAbutmentDesignLimitOfTeeth.Count > 0)
            {
                throw new StopProcessorControlWithoutErrorException();
            }

            if(Config.ApplicationSettings.TotalProsthesisProstheticToothScalingDetectionBeforeMerge)
            {
                var teethAffectedByWrongLengths = ProstheticToothSet.CheckOrFixWrongToothScaling(m_processor.ApplicableTeeth);
                // A null result also stops the start, so a scaling check that gives no answer
                // blocks the merge just as wrongly scaled teeth do.
                if(teethAffectedByWrongLengths == null || teethAffectedByWrongLengths.Count > 0)
                {
                    throw new StopProcessorControlWithoutErrorException();
                }
            }

            if (Config.ApplicationSettings.CloudBackendCrownGenerationLockedCrownWorkflow)
            {
                // This looks at input parts and parts to modify, with duplicates removed. A crown
                // whose lock state is null is treated as not locked; any locked crown stops the
                // start and is named by tooth number.
                var lockedCrowns = m_processor.GetAllPartsForInput(false).Union(m_processor.GetAllPartsToModify(false)).Distinct().Where(p => CrownGenerationToothPartInformation.IsLockedCrown(p) ?? false);
                if(lockedCrowns.Any())
                {
                    SolverenNotification.Show(ConfigBase.Translation.StringFormat("CloudOperation.CrownGeneration.SomeCrownsHaveNotBeenAcceptedYet", ToothList.ToothNumbersForDisplay(lockedCrowns)), Title, MessageBoxImage.Error);
                    throw new StopProcessorControlWithoutErrorException();
                }
            }

            if (Config.ApplicationSettings.MinThicknessShowWarningOnRemainingError)
            {
                //Calculate the held errors for display once again before showing because thickness errors should be collected in "ValidateMeshIfMinThicknessErrorAndShowErrorsDirectly" procedure.
                string minThicknessErrorMessageAllParts = "";
                // The hourglass is shown only while the parts are scanned and messages are built.
                // It is released before any dialog appears.
                using (var glassHolder = new HourGlassHolder())
                {

                    foreach (var p in m_processor.GetAllPartsForInput(false).Union(m_processor.GetAllPartsToModify(false)).Distinct())
                    {
                        // Only parts that carry a stored remaining-error value are examined. The
                        // helper returns a message only if the violation is above its threshold,
                        // so a blank message means the part is skipped.
                        if (p.GetMeshData_Double("MinThicknessLastAssureThicknessRemainingError") != null)
                        {
                            var minThicknessErrorMessage = MinThicknessMarkerMaker.GetLastAssureThicknessErrorMessageRemainingMinThicknessViolationOfPartIfAboveThreshold(p);
                            if (!string.IsNullOrWhiteSpace(minThicknessErrorMessage))
                            {
                                // Suppression is applied only to parts that belong to exactly one
                                // tooth. A message is dropped in three cases. The part is both
                                // reduced and anatomic. Or the part is anatomic or reduced, is not
                                // itself a WaxupsReducedFirst type, and its tooth has a
                                // WaxupsReducedFirst part. Or the part is a pontic.
                                if (p.Teeth.Count == 1)
                                {
                                    var tooth = p.Tooth;
                                    if ((ToothPartTypeCollection.ReducedParts.Contains(p.PartType) && ToothPartTypeCollection.AnatomicParts.Contains(p.PartType))
                                        || ((ToothPartTypeCollection.AnatomicParts.Contains(p.PartType) || ToothPartTypeCollection.ReducedParts.Contains(p.PartType))
                                            && (!ToothPartTypeCollection.WaxupsReducedFirst.Contains(p.PartType) && tooth.GetAllPartsByType(ToothPartTypeCollection.WaxupsReducedFirst).Count > 0))
                                        || ToothPartTypeCollection.Pontics.Contains(p.PartType)
                                        )
                                    {
                                        //suppress thickness error messages for parts in the tooth where a Reduced part with necessary model reduction exist. 
                                        continue;
                                    }
                                }

                                // Messages of all parts are joined, one per line, into a single
                                // text for one dialog.
                                minThicknessErrorMessageAllParts += minThicknessErrorMessage + Environment.NewLine;
                            }
                        }
                    }
                }

                if (!string.IsNullOrWhiteSpace(minThicknessErrorMessageAllParts))
                {
                    // The session event is recorded before the auto-run branch, so it is logged
                    // whether the violation ends up thrown or shown.
                    ErrorReporting.AddSessionEvent("RemainingMinThicknessViolationOccuredInMerge: " + minThicknessErrorMessageAllParts);

                    // In auto-run with crash reporting on, no dialog is shown. The violation is
                    // raised as a ToothProcessorException instead.
                    if(Config.ApplicationSettings.AutoRun && Config.ApplicationSettings.AutoRunReportProcessorExceptionsAsCrashReports)
                    {
                        throw new ToothProcessorException("RemainingMinThicknessViolationOccuredInMerge: " + minThicknessErrorMessageAllParts, true);
                    }

                    var isHardBlock = Config.ApplicationSettings.MinThicknessShowWarningOnRemainingErrorIsHardBlock;

                    // With the hard-block setting the dialog shows only OK with an error icon.
                    // Otherwise it offers OK and Cancel with a warning icon.
                    var r = SolverenMessageBox.Show(minThicknessErrorMessageAllParts, ConfigBase.Translation["RemainingMinThicknessViolationOccuredInMerge"], isHardBlock ? MessageBoxButton.OK : MessageBoxButton.OKCancel, isHardBlock ? MessageBoxImage.Error : MessageBoxImage.Warning);

                    // In hard-block mode even OK stops the start. In warning mode only Cancel
                    // stops, and OK continues with the violation accepted.
                    if (r == MessageBoxResult.Cancel || isHardBlock)
                    {
                        throw new StopProcessorControlWithoutErrorException();
                    }


                    // Line breaks are removed so the "ignored" session event is recorded as one
                    // line.
                    var escapedNotification = minThicknessErrorMessageAllParts.Replace(System.Environment.NewLine, "");

                    ErrorReporting.AddSessionEvent("AssureMinimumThicknessRemaingErrorIgnored(" + escapedNotification + ")");
                }
            }

            // Bridges are found among the applicable teeth. The start stops if the
            // insertion-direction check for milling fails, after that method has shown its own
            // error.
            if (!ConnectorProcessor.CheckBridgeInsertionDirectionForMillingAndShowError(ToothSorter.FindBridges(m_processor.ApplicableTeeth)))
            {
                throw new StopProcessorControlWithoutErrorException();
            }

            var bridgesWithConstaints = ConnectorProcessor.FindTeethWithConnectorConstraintsConnectedTo(m_processor.ApplicableTeeth);
            var bridgesWithUnitConstraints = ConnectorProcessor.FindTeethWithBridgeUnitConstraintsConnectedTo(m_processor.ApplicableTeeth);
            // The connector and bridge-unit constraint checks below run only if some applicable
            // tooth is connected to such constraints.
            if (bridgesWithConstaints.Count() > 0 || bridgesWithUnitConstraints.Count() > 0)
            {
                var thicknessCase = GetJaw().AllPartsOfTypes(ToothPartTypeCollection.WaxupsReducedFirst);
                bool hasAnyMopConstraintsCorner = m_processor.ApplicableTeeth.Any(t => t.GetPartsOfTypes(new ToothPartTypeCollection(ToothPartType.BridgeUnitConstraintsCornerMarker, ToothPartType.ConstraintsCornerMarkerPoint)).Count > 0);
                var alwaysUseSamplingCheckForMergedMeshes = Config.ApplicationSettings.BridgeConstraintsAlwaysUseSamplingCheckForMergedMeshes;

                // The length and size check here runs only in one case: no WaxupsReducedFirst part
                // exists in the jaw, no applicable tooth has a constraints corner marker, and the
                // sampling check for merged meshes is not forced by configuration.
                if (thicknessCase.Count <= 0 && hasAnyMopConstraintsCorner == false && alwaysUseSamplingCheckForMergedMeshes == false)
                {
                    // The check runs outside the wizard, or when the hard-block setting is on, or
                    // when the jaw has no ConnectorBridge part.
                    if (!IsInsideWizard || Config.ApplicationSettings.BridgeConnectorSizeAndArcLengthIsHardBlock || GetJaw().AllPartsOfType(ToothPartType.ConnectorBridge).Count == 0) //in old validation connector size and arc length is only checked if inside wizard! => not hard block but visual message with option back!
                    {
                        if (Config.ApplicationSettings.BridgeConnectorVisualizeLengths)
                        {
                            var bridgeConstraintsData = new BridgeConstraintsData();
                            // The visualization covers bridges over all teeth of the jaw and fills
                            // bridgeConstraintsData. The length check below covers only the
                            // applicable teeth.
                            ConnectorProcessorControl.VisualizeBridgeLengths(GetScene(), ConnectorProcessor.FindBridgesJoinedByVirtualGingivaOrConnectors(GetJaw().Teeth), BridgeLenghtViewerObjects, BridgeLengthSplineObjects, bridgeConstraintsData); //required SurfaceScanBridgeConstraints
                            if(Config.ApplicationSettings.SaveDataForChairSideBridgeConstraintsTest)
                            {
                                // For the chair-side test data, the filled constraints data is
                                // serialized to BridgeConstraintsData.xml in the project
                                // directory. FileMode.Create replaces an existing file.
                                var serializer = ConfigBase.GetXmlSerializer(typeof(BridgeConstraintsData));
                                var fs = Alphaleonis.Win32.Filesystem.File.Open(GetJaw().ProjectDir + "\\BridgeConstraintsData.xml", FileMode.Create);
                                serializer.Serialize(fs, bridgeConstraintsData);
                                fs.Close();
                            }
                        }

                        var bridges = ConnectorProcessor.FindBridgesJoinedByVirtualGingivaOrConnectors(m_processor.ApplicableTeeth);
                        var bridgesLength = new List<ConnectorProcessor.BridgeWithLength>();
                        // CalculateBridgeLengths may return several entries per bridge, so all of
                        // them are added to one flat list.
                        foreach (var b in bridges)
                        {
                            bridgesLength.AddRange(ConnectorProcessor.CalculateBridgeLengths(b, false));
                        }

                        // The hard-block setting is passed on, so this call enforces the limits or
                        // only reports them, depending on configuration.
                        ConnectorProcessorControl.FindBridgesWithInvalidConstraints(m_processor.ApplicableTeeth, bridgesLength, true, Config.ApplicationSettings.BridgeConnectorSizeAndArcLengthIsHardBlock, false, false);
                        if (Config.ApplicationSettings.SaveDataForChairSideBridgeConstraintsTest)
                        {
                            var partNameList = new List<string>();
                            var connectorNo = 0;
                            // Each connector mesh is saved once per part name, as Connector0,
                            // Connector1 and so on, in the order found. For example, if two bridge
                            // entries share connector "C1", the name check keeps it from being
                            // saved twice, and the next new connector is Connector1.
                            foreach (var b in bridgesLength)
                            {
                                if (b != null && b.bridge != null && b.bridge.Count > 0)
                                {
                                    foreach (var t in b.bridge)
                                    {
                                        foreach (var c in t.GetAllPartsByType(ToothPartType.ConnectorBridge))
                                        {
                                            if (c != null && !partNameList.Contains(c.Name))
                                            {
                                                partNameList.Add(c.Name);
                                                DentalHelperLib.OutputForAutoTestSystemHelper.SaveMeshOfToothPartoFile(c, MeshFileFormat.Eoff, GetJaw().ProjectDir, "Connector" + connectorNo, "eoff");
                                                connectorNo++;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            if (Config.ApplicationSettings.ThimbleCrownAdaptGingivaAskUserAlsoInMergeParts)
            {
                // When configured, the user is asked here whether the thimble-crown gingiva should
                // adapt to the crowns, before any undo data is stored.
                ThimbleCrownSelectNextStepProcessorControl.AskThimbleCrownGingivaAdaptToCrownsQuestionAnswer(this);
            }

            if (IsInsideWizard)
            {
                // Both usage counters are logged on each wizard start of this control. The second
                // one marks that the next step was merge parts.
                SolverenAppInfo.StatisticsLogUsage("SelectNextStepInWizard");
                SolverenAppInfo.StatisticsLogUsage("SelectNextStepInWizard.IsMergePartsProcessor");
            }

            // The undo backup is stored only now, after all blocking checks, and before outdated
            // merged parts are removed and Prepare runs.
            m_processor.UndoActionStoreBackup(false);
            m_processor.UndoActionStoreExtraProcessorsAppliedOfPartsInTeethThatAreNotModifiedParts();

            // The bite-splint trimming panel is shown only for bite-splint cases, and is
            // configured from the bite-splint teeth only.
            if (IsBiteSplintToothCase)
            {
                panelBiteSplintToothTrimming.Visibility = Visibility.Visible;
                var applicableTeethForBiteSplint = m_processor.ApplicableTeeth.Where(t => t.ReconstructionType == ReconstructionType.BiteSplint).ToList();
                bool? biteSplintToothTrimModeOfTeeth = null;
                // The checkbox state is combined over the teeth. It is true if every tooth trims,
                // false if none does, and null (indeterminate) if they differ. A tooth with mode
                // none falls back to trimCutBySpline when that default is on, otherwise to
                // (BiteSplintToothTrimBottomMode)(-1). Example: one tooth set to trimCutBySpline
                // (above 0, true) and one unset with the default off (-1, false) give null, and
                // the loop breaks.
                foreach (var t in applicableTeethForBiteSplint)
                {
                    var cur = t.GetConstructionParamAsEnum<BiteSplintToothTrimBottomMode>(ConstructionParam.BiteSplintToothTrimMode, BiteSplintToothTrimBottomMode.none);
                    if (cur == BiteSplintToothTrimBottomMode.none)
                    {
                        cur = Config.ApplicationSettings.BiteSplintToothTrimBySplineCurveDefault ? BiteSplintToothTrimBottomMode.trimCutBySpline : (BiteSplintToothTrimBottomMode)(-1);
                    }
                    bool currentTrimmNotNone = cur > 0;
                    if (biteSplintToothTrimModeOfTeeth == null)
                    {
                        biteSplintToothTrimModeOfTeeth = currentTrimmNotNone;
                    }
                    else if (biteSplintToothTrimModeOfTeeth.Value != currentTrimmNotNone)
                    {
                        //Unknown = different trim mode values of teeth
                        biteSplintToothTrimModeOfTeeth = null;
                        break;
                    }
                }

                cbBiteSplintToothTrimming.IsChecked = biteSplintToothTrimModeOfTeeth;
                // The offset slider is configured from the same bite-splint teeth that set the
                // checkbox.
                ConfigureValueSliderFromParam(applicableTeethForBiteSplint, ConstructionParam.BiteSplintToothTrimCutWithOffset, slideBiteSplintToothTrimmingOffset);
            }
            else
            {
                panelBiteSplintToothTrimming.Visibility = Visibility.Collapsed;
            }

            if (!DentalProcessorDLL.ModelCreatorAllowed)
            {
                // The model builder button is hidden when the model creator is not licensed. The
                // nesting button is hidden here in every case, and UpdateNestingButton at the end
                // decides its final state.
                btnModelBuilder.Visibility = Visibility.Collapsed;
            }
            btnNesting.Visibility = Visibility.Collapsed;

            //Reset flag. Restore necessary for "use last settings" procedure.
            if (m_processor.m_SupraStructureAllowedForTheseParts != null)
            {
                // Suprastructure permissions left from an earlier run are undone, and then the
                // field is cleared, so a repeated start does not reuse them.
                AllowSuprastructureProcessor.UndoAllowedForTheseParts(m_processor.m_SupraStructureAllowedForTheseParts);
                m_processor.m_SupraStructureAllowedForTheseParts = null;
            }

            // The suprastructure processor is given all teeth of the jaw, not only the applicable
            // ones. If none of them applies, the suprastructure button is hidden.
            _allowSupraastructureProcessor = new AllowSuprastructureProcessor();
            _allowSupraastructureProcessor.Teeth = GetJaw().Teeth;
            if (_allowSupraastructureProcessor.ApplicableTeeth.Count < 1)
            {
                btnSuprastructure.Visibility = Visibility.Collapsed;
            }
            else
            {
                if (Config.ApplicationSettings.MergePartsDesignSuprastructureRequired)
                {
                    // When a suprastructure design is required, Done is hidden and the next step
                    // is set to the suprastructure design. With the auto-next setting it is taken
                    // automatically after Prepare.
                    btnDone.Visibility = Visibility.Collapsed;
                    NextStep = NextStepOption.MergePartsDesignImplantSuprastructure;
                    if (Config.ApplicationSettings.MergePartsDesignSuprastructureRequiredAutoNext)
                    {
                        AutoNextAfterPrepare = true;
                    }
                }

                if (_allowSupraastructureProcessor.AreAllApplicableEndos())
                {
                    // The endo icon is used only when every applicable tooth of the suprastructure
                    // processor is an endo case.
                    btnSuprastructure.KeywordIcon = "DentalProcessors.EndoDesignSuprastructure";
                }
                else if (Config.ApplicationSettings.MergePartsSubStructureLikeAbutmentsOnlyFirst && m_processor.MergeSubstructuresLikeAbutmentsOnlyCase != true)
                {
                    //Set to yes to check if abutment only merge would cover parts - else set to false for not using this feature
                    //After abutment only merge the value is resetted (if case is activated) so we can use the modifty suprastructure btn!
                    m_processor.MergeSubstructuresLikeAbutmentsOnlyCase = true;

                    //invalidate cache because we now changed eligible abutments
                    m_processor.ApplicableTeethFlushCache();

                    //it should always be greater than zero because the MergeSubstructuresLikeAbutmentsOnlyCase is only for Abutments onl,y if there isn't an abutment nothing can be merged
                    //(e.g. also if only temporary model is applicable to designer, not listed as abutment)
                    if (m_processor.ApplicableTeeth.Count == 0)
                    {
                        // If the abutment-only mode leaves no applicable teeth, this is reported
                        // as an exception. The mode is reset to null and the cache is flushed
                        // again, so the normal merge continues.
                        DentalConfig.ErrorReporting.HandleException(new Exception($"MergePartsSubStructureLikeAbutmentsOnlyFirst lead to no applicable teeth"));
                        m_processor.MergeSubstructuresLikeAbutmentsOnlyCase = null;
                        m_processor.ApplicableTeethFlushCache();

                    }
                }
            }

            // This check runs only for the exact MergePartsProcessor type, not derived processors,
            // and not in the abutment-only case.
            if (m_processor.GetType() == typeof(MergePartsProcessor) && m_processor.MergeSubstructuresLikeAbutmentsOnlyCase != true)
            {
                foreach (Tooth t in m_processor.Teeth)
                {
                    ToothPart scanPart = t[ToothPartType.ScanBody];
                    // A scan body counts as already scanned in if merge-to-waxup or
                    // add-remove-mesh was applied to it.
                    if (scanPart != null && (scanPart.GetProcessorsUsed(typeof(MergePartsToWaxupProcessor)) || scanPart.GetProcessorsUsed(typeof(AddRemoveMeshProcessor))))
                    {
                        //already scanned
                        if (t[ToothPartType.Waxup] == null && t[ToothPartType.Gingiva] == null && t.GetPartByType(ToothPartTypeCollection.Adapted.Minus(ToothPartTypeCollection.AbutmentParts).Join(ToothPartTypeCollection.Pontics)) != null)
                        {
                            var mergePartsCurrentText = ConfigBase.Translation["AdditionalWaxupScanNotAdaptedToTeethYet"];
                            var mergedLabel = "AdditionalWaxupScanNotAdaptedToTeethYet.MergeAnyways";
                            var cancelLabel = "Cancel";
                            // Index 0 is the "merge anyways" button. It ends the loop, so no
                            // further teeth are asked about. Any other answer stops the start.
                            if (DentalConfig.MultiMessageBox.Show(Title, mergePartsCurrentText + " : " + Environment.NewLine + scanPart.Name, DentalCADWindow, mergedLabel, cancelLabel) == 0)
                            {
                                break;
                            }
                            else
                            {
                                throw new StopProcessorControlWithoutErrorException();
                            }
                        }
                    }
                }
            }

            if (DentalData.Config.ApplicationSettings.ImplantTypeSubstructurScanIsPrototype || DentalData.Config.ApplicationSettings.ImplantTypeSubstructurScanIsDisabled)
            {
                if (m_processor.ApplicableTeeth.Any(t => t.ImplantType == ImplantType.SubstructureScan))
                {
                    // With the disabled setting the start always stops for substructure-scan
                    // teeth. With the prototype setting it stops only when the user declines the
                    // prototype warning.
                    if (!DentalHelperLib.ToothProcessorException.ShowPrototypeWarningMessage("FeatureDescriptionImplantTypeSubstructureScan", !Config.ApplicationSettings.ImplantTypeSubstructurScanIsDisabled) || DentalData.Config.ApplicationSettings.ImplantTypeSubstructurScanIsDisabled)
                    {
                        throw new StopProcessorControlWithoutErrorException();
                    }
                }
            }

            // These are teeth with a bottom spline curve but no bridge-unit corner marker, meaning
            // thimble crowns without virtual gingiva. They block the merge unless the
            // abutment-only case is active.
            var teethWithoutColllar = m_processor.ApplicableTeeth.Where(t => (t[ToothPartType.BottomSplineCurve] != null && t[ToothPartType.BridgeUnitConstraintsCornerMarker] == null)).ToList();

            if (teethWithoutColllar.Count > 0 && !m_processor.MergeSubstructuresLikeAbutmentsOnlyCase.GetValueOrDefault(false))
            {
                SolverenNotification.Show(ConfigBase.Translation.StringFormat("ThimbleCrownRequiresVirtualGingiva", ToothList.ToothNumbersForDisplay(teethWithoutColllar)), Title, MessageBoxImage.Error);
                throw new StopProcessorControlWithoutErrorException();
            }

            bool doSLMAvailableCheck = false;
            //workaround: abutmentcutting does not work with SLM atm. through translations: choose SLM works as expected
            if (m_processor.GetAllPartsToModify(false).Where(p => ToothPartTypeCollection.AbutmentParts.Contains(p.PartType)).ToList().Any(p => p.GetProcessorsUsed(typeof(AbutmentCuttingProcessor).ApplicableDesignerProcessor())))
            {
                m_processor.MergeMeshesForMilling = false;
                doSLMAvailableCheck = true;
            }

            if (Config.ApplicationSettings.MergePartsPreferLaserMelting)
            {
                doSLMAvailableCheck = true;
            }

            // domilling is set only when a tooth's construction parameter forbids automatic
            // printing. It then excludes the SLM path in the decision further below.
            bool domilling = false;

            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                // By operator precedence this reads as: corner marker present with neither Waxup
                // nor Gingiva, or a bite splint. Either case forces laser melting.
                if (tooth[ToothPartType.BridgeUnitConstraintsCornerMarker] != null && tooth[ToothPartType.Waxup] == null && tooth[ToothPartType.Gingiva] == null || tooth.ReconstructionType == ReconstructionType.BiteSplint)
                {
                    SLMRequired = true; //do not allow milling => order as SLM
                }
                if (tooth.ReconstructionType == ReconstructionType.HollowAbutment || tooth[ToothPartType.HollowAbutmentRetention] != null)
                {
                    //meshes generated for SLM production (harddisk inherited right angle hollow space, in milled version generated tiny holes to allow milling tools to remove support material)
                    SLMRequired = true;
                }

                var prostheticMesh = tooth[ToothPartType.ProstheticToothMesh];
                // For full dentures, laser melting is forced when oversize surfaces will probably
                // be generated after merging.
                if (Config.ApplicationSettings.SaveAdditionalFullDentureOversizeSurfacesRequireSLMMerge 
                    && tooth.ReconstructionType == ReconstructionType.FullDenture)
                {
                    var WillOversizeSurfacesProbablyBeGeneratedAfterMerging = ProstheticToothOversizeGenerator.WillOversizeSurfacesProbablyBeGeneratedAfterMerging(tooth);
                    if (WillOversizeSurfacesProbablyBeGeneratedAfterMerging == true)
                    {
                        //only allow SLM, not milling because the mesh changes after merging!
                        SLMRequired = true;
                    }
                }

                // A confidential prosthetic tooth mesh with triangles, on a tooth that has a
                // bridge connector, forces laser melting when its
                // "IsConfidentialProstheticToothAllowBridge" flag is above 0.
                if (prostheticMesh != null && prostheticMesh.TriangleCount > 0 && tooth[ToothPartType.ConnectorBridge] != null && prostheticMesh.IsConfidential)
                {
                    var isConfidentialProstheticToothAllowBridge = prostheticMesh.GetMeshData_Int("IsConfidentialProstheticToothAllowBridge");
                    if (isConfidentialProstheticToothAllowBridge > 0)
                    {
                        // allow prosthetic tooth set = must be always SLM
                        SLMRequired = true;
                    }
                }
            }

            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                try
                {
                    // The construction parameter is stored as a number and rounded to the enum.
                    // Any exception for a tooth is caught below, and that tooth is skipped.
                    var isSlmNotAllowed = (MergePartsSuitableForPrinting)(int)Math.Round(tooth.GetConstructionParam(ConstructionParam.MergePartsIsSuitableForPrintingAsEnum, false));
                    // The monoblock rules apply only when the parameter is automatic, the tooth
                    // has a ProstheticBaseAdaptToChangingCrowns part, and the tooth is implanted.
                    if (isSlmNotAllowed == MergePartsSuitableForPrinting.NotExistedOrAutomatic && tooth[ToothPartType.ProstheticBaseAdaptToChangingCrowns] != null && tooth.GetConstructionParam(ConstructionParam.IsImplanted) > 0)
                    {
                        var prostheticBaseAdaptToothPocketsDisabled = tooth[ToothPartType.ProstheticBaseAdaptToChangingCrowns].GetMeshData_Int("ProstheticBaseAdaptToothPocketsDisabled");

                        var b_prostheticBaseAdaptToothPocketsDisabled = prostheticBaseAdaptToothPocketsDisabled.GetValueOrDefault(0) > 0;

                        ProstheticMonoblockMode monoblockMode = ProstheticMonoblockMode.NotExistedOrAutomatic;
                        // monoblockMode is filled through ref. Both delete modes deny automatic
                        // printing. The save-where-no-form-fit mode only requests the SLM check,
                        // and only when tooth pockets are disabled.
                        var oneMonoblockConfigIsAffected = m_processor.IsProstheticMonoblockAffectedInToothByThisProcesor(tooth, ref monoblockMode);
                        if (oneMonoblockConfigIsAffected.GetValueOrDefault(false))
                        {
                            if (monoblockMode == ProstheticMonoblockMode.AlwaysDelete)
                            {
                                isSlmNotAllowed = MergePartsSuitableForPrinting.DenyAutomaticPrintingOrCustomMilling;
                            }
                            else if (monoblockMode == ProstheticMonoblockMode.AlwaysDeleteOnlyDuringMergePartsAlwaysSaveMonoblockAfterMergePartsFinished)
                            {
                                isSlmNotAllowed = MergePartsSuitableForPrinting.DenyAutomaticPrintingOrCustomMilling;
                            }
                            else if (monoblockMode == ProstheticMonoblockMode.AlwaysSaveWhereIntaglioHasNoFormFitMonoblock && b_prostheticBaseAdaptToothPocketsDisabled)
                            {
                                doSLMAvailableCheck = true;
                            }
                        }
                    }

                    if (isSlmNotAllowed == MergePartsSuitableForPrinting.DenyAutomaticPrintingOrCustomMilling)
                    {
                        if (SLMRequired)
                        {
                            // A tooth that forbids printing while laser melting is already
                            // required is reported, and the loop ends at that tooth.
                            ErrorReporting.HandleException(new Exception("Error: Mismatch between ConstructionParam.MergePartsSuitableForPrinting.Forbidden ans SLMRequired"), false);
                            break;
                        }

                        // Forbidding printing means milling: the SLM check is cancelled and
                        // domilling is set.
                        SLMimpossible = true;
                        doSLMAvailableCheck = false;
                        domilling = true;
                    }
                    else if (isSlmNotAllowed == MergePartsSuitableForPrinting.RequiresAutomaticPrintingAlwaysAllowCustomBlockMilling)
                    {
                        // This value only requests the SLM availability check. The next one also
                        // makes laser melting required.
                        doSLMAvailableCheck = true;
                    }
                    else if (isSlmNotAllowed == MergePartsSuitableForPrinting.RequiresAutomaticPrintingAllowedForCustomMilling) //SLM
                    {
                        doSLMAvailableCheck = true;
                        SLMRequired = true;
                    }
                }
                catch
                {
                    //ignored!
                }
            }

            //Load/create required config interface
            panelSaveAdditionalEnlargedPart.Visibility = Visibility.Collapsed;
            // The enlarged-part panel is hidden by default and shown only when a tooth has a
            // usable scale factor and the show setting is on.
            if (Config.ApplicationSettings.SaveAdditionalEnlargedPartScaleFactorAllowed)
            {
                foreach (Tooth tooth in m_processor.ApplicableTeeth)
                {
                    double? scaleFactor = tooth.GetConstructionParam(ConstructionParam.SaveAdditionalEnlargedPartScaleFactor);
                    // Only a set, non-negative, non-NaN scale factor counts. The first such tooth
                    // configures both sliders from all applicable teeth, forces laser melting, and
                    // ends the loop.
                    if (scaleFactor >= 0 && !double.NaN.Equals(scaleFactor))
                    {
                        if (Config.ApplicationSettings.SaveAdditionalEnlargedPartShowInMergedParts)
                        {
                            ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.SaveAdditionalEnlargedPartScaleFactor, sliderSaveAdditionalEnlargedPartUpscalePrecentage);
                            ConfigureValueSliderFromParam(m_processor.ApplicableTeeth, ConstructionParam.SaveAdditionalEnlargedPartAdditionalBoundaryLength, sliderSaveAdditionalEnlargedPartAdditionalBoundaryLength);

                            var scaleFactorPrecentageValue  = sliderSaveAdditionalEnlargedPartUpscalePrecentage.Value;
                            // A null slider value is treated as 1, which enables the
                            // boundary-length slider. Only a percentage of 0 or less disables it.
                            if (scaleFactorPrecentageValue.GetValueOrDefault(1) <= 0)
                            {
                                sliderSaveAdditionalEnlargedPartAdditionalBoundaryLength.IsEnabled = false;
                            }
                            else
                            {
                                sliderSaveAdditionalEnlargedPartAdditionalBoundaryLength.IsEnabled = true;
                            }

                            panelSaveAdditionalEnlargedPart.Visibility = Visibility.Visible;
                        }

                        SLMRequired = true;
                        break;
                    }
                }
            }

            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                // Each bridge or veneering bridge tooth requests the SLM check, unless milling was
                // forced.
                if ((ReconstructionType.Bridge == tooth.ReconstructionType || ReconstructionType.VeneeringBridge == tooth.ReconstructionType))
                {
                    if (domilling == false) { doSLMAvailableCheck = true; }
                }
                // The first tooth that is not a pontic type (full dentures and models always
                // qualify) and is not implanted ends the loop. It requests the SLM check unless
                // milling was forced.
                if (tooth.ReconstructionType != ReconstructionType.Pontic && !ReconstructionTypeCollection.Pontics.Contains(tooth.ReconstructionType) || (tooth.ReconstructionType == ReconstructionType.FullDenture || tooth.ReconstructionType == ReconstructionType.Model))
                {
                    //mesh for bridge at coping could be too thin (no thickness parameter required now since configparam is throwing exception if no value set also for coping)
                    if (tooth.GetConstructionParam(ConstructionParam.IsImplanted) == 0)
                    {
                        // SLM is also possible => assure that mesh is thick enough
                        if (domilling == true) { break; } else { doSLMAvailableCheck = true; break; }
                    }
                }
            }
            // AcceptEnabled is cleared until the merge has run. From here on SLMimpossible is true
            // only if the debugging setting further below sets it.
            AcceptEnabled = false;
            SLMimpossible = false;

            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                if (tooth.ReconstructionType == ReconstructionType.RPD_Attachment)
                {
                    var attachmentPart = tooth[ToothPartType.AttachmentBolt];
                    if (attachmentPart != null)
                    {
                        // An RPD attachment tooth whose AttachmentBolt part is a bolt type forces
                        // laser melting.
                        if (LoadAttachmentProcessor.IsAttachmentBoltType(attachmentPart))
                        {
                            SLMRequired = true;
                        }
                    }
                }
            }

            // This list collects existing merged parts that are outdated and should be removed. A
            // part is outdated when a reconstruction part of the same tooth changed at the same
            // time as, or after, the merged part.
            var partsCreatedBySuperStructure = new List<ToothPart>();
            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                var existedMergedPartsOfTeeth = tooth.GetAllPartsByType(ToothPartTypeCollection.MergedParts);
                // Teeth without merged parts are skipped. So are all teeth when the processor is
                // set not to merge again on reattach.
                if (existedMergedPartsOfTeeth.Count > 0 && !m_processor.DoNotMergeAgainWhenProcessorIsReattached.GetValueOrDefault(false))
                {
                    foreach (var modifiedPart in tooth.Parts)
                    {
                        if (ToothPartTypeCollection.MergedParts.Join(ToothPartTypeCollection.PartsThatAreSavedWithoutMerging).Contains(modifiedPart.PartType))
                        {
                            //only non merged/merged ToothPartTypes are valid (but only when they can potentially not be merged/are not merged into anything bigger...
                            continue;
                        }

                        // Only reconstruction parts can outdate a merged part, and the two
                        // constraint corner marker types are excluded.
                        if (ToothPartTypeCollection.Reconstructions.Contains(modifiedPart.PartType) && modifiedPart.PartType != ToothPartType.BridgeUnitConstraintsCornerMarker && modifiedPart.PartType != ToothPartType.ConstraintsCornerMarkerPoint)
                        {
                            foreach (var existedMergedPart in existedMergedPartsOfTeeth)
                            {
                                // A MergedRetentionModel is outdated only by changes to
                                // BridgeBaseRetentionModel or AbutmentBottom. Any other merged
                                // type can be outdated by any reconstruction part.
                                if (existedMergedPart.PartType != ToothPartType.MergedRetentionModel || modifiedPart.PartType == ToothPartType.BridgeBaseRetentionModel || modifiedPart.PartType == ToothPartType.AbutmentBottom)
                                {
                                    if (existedMergedPart.PartType == ToothPartType.HemiMonoblockReinforcementInOcclusalContacts || existedMergedPart.PartType == ToothPartType.HemiMonoblockReinforcementOverlapping)
                                    {
                                        if (ToothPartTypeCollection.AnatomicParts.Contains(modifiedPart.PartType))
                                        {
                                            //no need to delete HemiMonoblockReinforcementInOcclusalContacts or HemiMonoblockReinforcementOverlapping for anatomic teeth
                                            continue;
                                        }
                                        else if (modifiedPart.PartType == ToothPartType.Pontic || modifiedPart.PartType == ToothPartType.LoadedToothModel)
                                        {
                                            //only do invalid when HemiMonoblockReinforcementInOcclusalContacts later pontic or LoadedToothModel is still full-contour 
                                            var isPrereducedThimbleCrown = LoadToothmodelProcessor.IsPrereducedThimbleCrown(modifiedPart);
                                            // A null answer counts as prereduced, so the
                                            // reinforcement stays marked as outdated. Only a
                                            // definite false skips it.
                                            if (!isPrereducedThimbleCrown.GetValueOrDefault(true))
                                            {
                                                continue;
                                            }
                                        }
                                    }

                                    if (existedMergedPart.PartType == ToothPartType.ProstheticMonoblock)
                                    {
                                        // With the monoblock-keep setting on, a monoblock not
                                        // affected by this processor is kept. If it is affected,
                                        // it is kept unless some tooth's monoblock mode name
                                        // contains "AlwaysSaveMonoblockDuringMergeParts".
                                        if (Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockAvoidDeleteAutomaticallyDuringMergeParts
                                            && !m_processor.IsProstheticMonoblockAffectedInToothByThisProcesor(existedMergedPart))
                                        {
                                            continue;
                                        }
                                        else if (existedMergedPart.PartType == ToothPartType.ProstheticMonoblock
                                                 && Config.ApplicationSettings.TotalProsthesisAllowMergeToMonoblockAvoidDeleteAutomaticallyDuringMergeParts)
                                        {
                                            if (!existedMergedPart.Teeth.Any(t2 => t2.GetConstructionParamAsEnum<ProstheticMonoblockMode>(ConstructionParam.ProstheticMonoblockModeOfTeeth, ProstheticMonoblockMode.NotExistedOrAutomatic).ToString().Contains("AlwaysSaveMonoblockDuringMergeParts")))
                                            {
                                                continue;
                                            }
                                        }

                                        // Changes to merged scan bodies and to bridge connectors
                                        // never outdate a monoblock.
                                        if (modifiedPart.PartType == ToothPartType.MergedScanBody)
                                        {
                                            //ignore ScanBody when prosthesis is a monoblock.
                                            continue;
                                        }

                                        if (modifiedPart.PartType == ToothPartType.ConnectorBridge)
                                        {
                                            continue;
                                        }
                                    }
                                    else if (existedMergedPart.PartType == ToothPartType.MergedScanBody && modifiedPart.PartType == ToothPartType.ProstheticMonoblock)
                                    {
                                        //ignore merged ScanBodies delete if Monoblock was changed -> it is required in monoblock!
                                        continue;
                                    }

                                    // The timestamp comparison decides staleness, and the Contains
                                    // check keeps each merged part listed once. Example: a crown
                                    // changed at 5000 ms and a merged part stamped 4000 ms means
                                    // the merged part is added; equal stamps also add it.
                                    if (modifiedPart.LastChangedTimeInMs >= existedMergedPart.LastChangedTimeInMs && !partsCreatedBySuperStructure.Contains(existedMergedPart))
                                    {
                                        Trace.WriteLine($"MergePartsConsidersToAutoDeleted{existedMergedPart.Name} because {modifiedPart.Name} was changed afterwards");
                                        partsCreatedBySuperStructure.Add(existedMergedPart);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (partsCreatedBySuperStructure != null && partsCreatedBySuperStructure.Count > 0)
            {

                List<ToothPart> mergedPartsFullyFreeformMerged = new List<ToothPart>();
                List<ToothPart> definitelyMergedPartsToDelete = new List<ToothPart>();
                string mergedPartsFullyFreeformMergedMessageText = "";
                foreach (var existedMergedPart in partsCreatedBySuperStructure)
                {
                    // Parts the processor must always keep are skipped before any deletion or
                    // question.
                    if (m_processor.AlwaysKeepThisExistingMergedPart(existedMergedPart))
                    {
                        //e.g. solveren4imp scanstages of monoblock, etc.
                        continue;
                    }

                    //if mesh was created by freeform merge ask user if he wants to delete it other deleted automatically
                    if (existedMergedPart.GetProcessorsUsed(typeof(FreeformMergedProcessor)))
                    {
                        mergedPartsFullyFreeformMerged.Add(existedMergedPart);
                        mergedPartsFullyFreeformMergedMessageText += $"{existedMergedPart.Name}{Environment.NewLine}";
                    }
                    else
                    {
                        definitelyMergedPartsToDelete.Add(existedMergedPart);
                    }
                }

                if (mergedPartsFullyFreeformMerged.Count > 0)
                {
                    // Button 0 deletes the freeform-merged parts too, button 1 keeps them, and
                    // button 2 cancels.
                    int buttonIndex = MultiMessageBox.Show(ConfigBase.Translation["MergeParts.DeleteTheFollowingOutdatedMergedPartsThatWereFreeformMerged.Title"],
                                                  ConfigBase.Translation.StringFormat("MergeParts.DeleteTheFollowingOutdatedMergedPartsThatWereFreeformMerged.Description", mergedPartsFullyFreeformMergedMessageText),
                                                  DentalCADWindow,
                                                  "MergeParts.DeleteTheFollowingOutdatedMergedPartsThatWereFreeformMerged.Yes",
                                                  "MergeParts.DeleteTheFollowingOutdatedMergedPartsThatWereFreeformMerged.No",
                                                  "MergeParts.DeleteTheFollowingOutdatedMergedPartsThatWereFreeformMerged.Cancel"
                                                  );

                    // Cancel, or any negative index, stops the start before anything is removed.
                    if (buttonIndex < 0 || buttonIndex >= 2)
                    {
                        throw new StopProcessorControlWithoutErrorException();
                    }

                    if (buttonIndex == 0)
                    {
                        definitelyMergedPartsToDelete.AddRange(mergedPartsFullyFreeformMerged);
                    }
                }

                if(definitelyMergedPartsToDelete.Count > 0)
                {
                    // Removal happens only after the undo backup stored earlier, so it can be
                    // reverted.
                    RemoveMergedParts(definitelyMergedPartsToDelete);
                }
            }

            // The flag true negates the merged state so the checkbox matches the merged state.
            // This has to be refreshed when merging restarts.
            checkboxAbutmentCutScrewChannelAlsoThroughSuperstructure_UpdateStatusAndVisibilityFromTeeth(true/*negateMergedState*/); //always correct to merged state, has to be refreshed in case of restart merging
            expAdvancedSettings_updateVisibilityFromConent(); //also required for cutout mesh

            //misscutting when checkbox for SLM is not tick => user have to choose now => always required
            if (Config.ApplicationSettings.AbutmentCutScrewChannelAlsoThroughSuperstructureAllowedAtAll 
                && Config.ApplicationSettings.AbutmentCutScrewChannelAlsoThroughSuperstructurePreferSLM
                && m_processor.GetAllPartsForInput(false).Union(m_processor.GetAllPartsToModify(false)).Distinct().Any(tp => MergePartsProcessor.IsCutOutScrewChannelsPossibleOrRequiredForAbutmentCutScrewChannelAlsoThroughSuperstructure(tp, true).Count > 0))
            {
                // When the screw-channel cut through the superstructure is allowed and SLM is
                // preferred, the SLM check is requested if any input part or part to modify can or
                // must have its screw channels cut out.
                doSLMAvailableCheck = true;
            }

            if (Config.ApplicationSettings.MergePartsLaserMeltingDisabledForDebugging)
            {
                // The debugging switch makes laser melting impossible, which leads into the
                // milling-only branch below.
                SLMimpossible = true;
            }

            if (m_processor.ContainsToothToToothConnectors)
            {
                // Tooth-to-tooth connectors force laser melting.
                SLMRequired = true;
            }

            //default: merge for laser melting + milling
            if (SLMimpossible || domilling)
            {
                //could not change if after was can now be changed
                if (SLMRequired && domilling)
                {
                    // Laser melting required together with forced milling is a conflict that
                    // cannot be resolved here. It is logged and shown, and then milling is
                    // applied.
                    DentalConfig.ErrorReporting.AddSessionEvent("MergePartsSLMParameterConflictForbiddenByConstructionParam");
                    SolverenMessageBox.Show(ConfigBase.Translation["MergePartsSLMParameterConflictForbiddenByConstructionParam"], Title, MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // In the milling-only branch the SLM checkbox is disabled and unchecked, and
                // meshes are merged for milling.
                checkBoxForSLM.IsEnabled = false;
                checkBoxForSLM.IsChecked = false;
                //this call awaits the clear existed which may causes another HandleCheckBoxForSLM_changed call!
                m_processor.MergeMeshesForMilling = true;
            }
            else if (SLMRequired || doSLMAvailableCheck || domilling)
            {
                //not required for merging but available ticked for extra caise
                checkBoxForSLM.IsEnabled = !SLMRequired;
                //restore status to earlier value

                //possibly not graceful one time workaround : user could choose to use general settings if he can choose but doesn't without problem it is only changed when a tooth part was added/removed behind!

                checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                // The change handlers are detached so that setting IsChecked does not fire them.
                // The handler is then awaited once directly and reattached, so it runs exactly
                // once, in order.
                checkBoxForSLM.Unchecked -= checkBoxForSLM_changed;

                // The SLM path is tried first. The checkbox stays enabled only when laser melting
                // is not required.
                checkBoxForSLM.IsChecked = true;
                await HandleCheckBoxForSLM_changed(); //await works, because we wait for the task to end and continue after awaiting.
                checkBoxForSLM.Checked += checkBoxForSLM_changed;
                checkBoxForSLM.Unchecked += checkBoxForSLM_changed;

                // If the handler left milling on, ClearExisting is attempted. It receives false
                // when laser melting is required and null otherwise.
                if (m_processor.MergeMeshesForMilling == true)
                {
                    if (ClearExisting(SLMRequired ? false : null, showHourglass: true))
                    {
                        // a "stop in prepare action" was requested in between
                        if (m_processor == null)
                        {
                            // A null processor here means a stop was requested while awaiting, so
                            // nothing more is done.
                            return;
                        }
                        // On success, milling is switched off so the user is not asked again when
                        // merging restarts.
                        m_processor.MergeMeshesForMilling = false; //do not ask user again during restart!
                    }
                    else
                    {
                        // a "stop in prepare action" was requested in between
                        if (m_processor == null)
                        {
                            return;
                        }

                        // If clearing failed, the checkbox is unchecked with the handlers
                        // detached, and the handler is awaited once, so the control reflects the
                        // milling state.
                        checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                        checkBoxForSLM.Unchecked -= checkBoxForSLM_changed;

                        checkBoxForSLM.IsChecked = false;
                        await HandleCheckBoxForSLM_changed(); //await works, because we wait for the task to end and continue after awaiting.
                        checkBoxForSLM.Checked += checkBoxForSLM_changed;
                        checkBoxForSLM.Unchecked += checkBoxForSLM_changed;
                    }
                }
            }
            else
            {
                // When no SLM rule applies, the checkbox is left enabled for the user's choice.
                checkBoxForSLM.IsEnabled = true;
                //default values are used to configure (milling / SLM bypassing!) anatomic expert)
            }

            // This records whether merged output already existed before this run. It feeds the
            // decision below on whether to merge again.
            m_MergingExistedBefore = m_processor != null && m_processor.GetAllPartsToModify(false).FirstOrDefault() != null;
            m_ToothPartsSetToInvisible = null;
            // The current visibility flags are saved before the defaults are applied, so they can
            // be restored later.
            SaveVisibilityFlags();
            ApplyDefaultVisibilites();
            updateButtonState();

            // Bad preform intrusions disable the start button, which skips the merge below and
            // shows the SLM problem panel instead.
            if (CorrectPlacementProcessor.FindBadPreformIntrusions(m_processor.ApplicableTeeth, true))
            {
                buttonStart.IsEnabled = false;
            }

            // The distance visualization lock is created only if bite-splint rims exist, the lock
            // setting (falling back to the jaw-movement setting when null) is on, no lock exists
            // yet, and articulator results are present.
            if (GetJaw().AllPartsOfType(ToothPartType.BiteSplintRim).Count > 0 && (Config.ApplicationSettings.MergePartsDistanceToAntagonistVisualizationLockForBiteSplintsAndOtherPartsThatIntentionallyIntersect ?? Config.ApplicationSettings.MergePartsJawMovementLockAllTime))
            {
                if (m_DistanceToAntagonistVisualizationLockForBiteSplintsAndOtherPartsThatIntentionallyIntersect == null)
                {
                    if (GetJaw().ArticulatorResults != null && GetJaw().ArticulatorResults.Values != null)
                    {
                        m_DistanceToAntagonistVisualizationLockForBiteSplintsAndOtherPartsThatIntentionallyIntersect = new DistanceToAntagonistVisualizationLock(true);
                    }
                }
            }

            // The merge starts when the button is enabled, and either no merged output existed or
            // the processor may merge again on reattach.
            if (buttonStart.IsEnabled && (!m_MergingExistedBefore || m_processor.DoNotMergeAgainWhenProcessorIsReattached != true))
            {
                // Automatic proceed-to-production without progress bars needs all four conditions,
                // including running inside the wizard.
                if (Config.ApplicationSettings.MergedPartsAutoProceedToProduction && IsInsideWizard && Config.ApplicationSettings.MergedPartsAutoProceedToProductionNoProgressBars && IsMergedPartsAutoProceedToProductionPossible(this))
                {
                    // On this path Prepare is run directly, not through Start.
                    IsPrepareActionRun = true;

                    // The handler is removed before it is added, so repeated starts do not
                    // subscribe it twice.
                    AsyncAwaitHelper.OnIsRunningChanged -= AsyncAwaitHelper_OnIsRunningChanged;
                    AsyncAwaitHelper.OnIsRunningChanged += AsyncAwaitHelper_OnIsRunningChanged;
                    ProcessorAsyncSettings.ShowBusyControlWhileRunning = true;
                    ProcessorAsyncSettings.KeepBusyControlActive = true;
                    // Either command-line switch, compared case-insensitively, turns off async
                    // execution. The GUI toggle is still forced on.
                    AsyncAwaitHelper.AsyncEnabled = !(Environment.CommandLine.ToLowerInvariant().Contains("/MergePartsWithoutThread".ToLowerInvariant()) ||
                                                      Environment.CommandLine.ToLowerInvariant().Contains("/MergePartsSingleThreaded".ToLowerInvariant()));

                    AsyncAwaitHelper.ToggleGuiEvenIfAsyncDisabled = true;
                    try
                    {
                        using (AsyncAwaitHelper.CreateTemporarySetRunning())
                        {
                            // Prepare runs through the helper and is awaited, and then the stopped
                            // handler runs with this run's id.
                            await AsyncAwaitHelper.callFuncAsync(() => m_processor.Prepare(true));
                            await Handle_m_processor_MergePartsProcessorStopped(m_processor, myMergeRunId);
                            // A missing processor or helper, or a cancellation on the helper or
                            // its watchdog, is raised as a user break.
                            if (m_processor == null || AsyncAwaitHelper == null || AsyncAwaitHelper.CancellationPending || AsyncAwaitHelper.WatchDog == null || AsyncAwaitHelper.WatchDog.CancellationPending)
                            {
                                throw new UserBreakException();
                            }
                        }
                        updateButtonState();
                    }
                    catch (UserBreakException)
                    {
                        // A user break is rethrown unchanged to the caller. The finally block
                        // still restores the async settings.
                        throw;
                    }
                    finally
                    {
                        // Async is always switched back on. The busy control is released only if
                        // the control was not terminated.
                        if (AsyncAwaitHelper != null)
                        {
                            AsyncAwaitHelper.AsyncEnabled = true;
                        }
                        if (AsyncAwaitHelper != null && Terminated == false)
                        {
                            ProcessorAsyncSettings.KeepBusyControlActive = false;
                        }
                    }
                }
                else
                {
                    // The normal path awaits Start, which runs the merge.
                    await Start();
                }
            }
            else
            {
                // When the merge does not start, the SLM problem panel is shown if it is needed.
                SLMProblemShowPanelIfRequired();
            }

            // The button and checkbox refreshes run only if the processor still exists after the
            // awaited steps.
            if (m_processor != null)
            {
                _hideFreeformMergeButtonAllowed = true;
                UpdateFreeformMergeButton();

                UpdateModelBuilderButton();
                UpdateOrthoRestorativeNowButton(this, btnDesignOrthoRestorativeNow);
                UpdateSmileCreatorButton(this, btnSmileCreator);
                UpdateVirtualPreparationsNowButton(this, btnDesignVirtualPreparationsNow);
                UpdateThimbleCrownButton();
                UpdateBridgeSplitButton();
                UpdateNestingButton();
                UpdatePartialFrameworkAndDesignOverdentureButton(true);
                UpdatePartialFrameworkForSplitBarButton(true);
                // No negation is used here because, at this point, the checkbox state is the same
                // as the merge-parts state.
                checkboxAbutmentCutScrewChannelAlsoThroughSuperstructure_UpdateStatusAndVisibilityFromTeeth(false /*is the same as for merge parts here, it doesn't require negation*/);
                expAdvancedSettings_updateVisibilityFromConent(); //current change state of  CutOutScrewChannels mesh not required here, because config params were not changed at this time!

                // This marks the prepare step as finished for this control.
                _prepareControlActionFinished = true;

                if (m_processor.m_SupraStructureAllowedForTheseParts != null)
                {
                    // The suprastructure permissions of this run are cleared once preparation is
                    // done.
                    m_processor.m_SupraStructureAllowedForTheseParts = null;
                }
                if (Config.ApplicationSettings.SaveDataForAbutmentTest)
                {
                    // For abutment test data, the MergedRetentionModel meshes of the applicable
                    // teeth are saved to the project directory.
                    OutputForAutoTestSystemHelper.SaveMeshOfToothPartTypeToFile(m_processor.ApplicableTeeth, ToothPartType.MergedRetentionModel, MeshFileFormat.Solveren, GetJaw().ProjectDir, "Abutment", "eoff");
                }
            }
        }
    }
}
