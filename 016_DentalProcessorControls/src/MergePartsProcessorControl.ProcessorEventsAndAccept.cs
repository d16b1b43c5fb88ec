/*
 * Provides the merge-parts step's behaviour when a processor is attached, when a merge run starts,
 * when the user accepts the step, and when the scene is saved. Processor_Changed caches the
 * attached processor in m_processor. The started handler flags merged parts for saving and sets
 * requireResaveAllExistingPartsInAcceptAsync, which HandleAcceptAsync later reads to trigger a
 * resave. HandleAcceptAsync runs a fixed chain of checks and dialogs, any of which can return
 * false to keep the control open. It then routes to the next processor via NextProcessorOverride
 * based on NextStep. SaveSceneIfRequiredAsync returns null when no save was attempted, otherwise
 * the save result.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;
using System.Windows.Controls.Primitives;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für MergePartsProcessorControl.xaml
    /// </summary>
    public partial class MergePartsProcessorControl : IProcessorControl, INextStepOption
    {
        /// <summary>
        /// Sets up the control for a newly attached processor; anything that is not a
        /// MergePartsProcessor leaves m_processor null, and every later step checks for that.
        /// </summary>
        public async Task Processor_Changed(IProcessor processor)
        {
            Processor_ChangedBase(processor);
            m_processor = processor as MergePartsProcessor;
            m_processor?.ResetModelBuildingRequiredBeforeStart();
			// A non-null DoNotMergeAgainWhenProcessorIsReattached means an earlier accept in
			// HandleAcceptAsync already set it to true or false, so this attach counts as a
			// reattach.
			m_ProcessorWasReattached = m_processor?.DoNotMergeAgainWhenProcessorIsReattached != null;

			await PrepareControlActionAsync();

			// Auto-back is only requested after PrepareControlActionAsync has finished and only
			// when accept is enabled at that point.
			if (m_processor != null)
				if (m_processor.AutoNextStepAfterSuccessfulMerge && AcceptEnabled)
					AutoBackAfterReattach = true;
		}

		/// <summary>
		/// Async void event handler: a UserBreakException is swallowed so a user break ends the
		/// handler quietly, while other exceptions are not caught here.
		/// </summary>
		private async void m_processor_MergePartsProcessorStartedAsync(object sender, int mergeRunId)
		{
			try
			{
				if (m_processor == null) // was maybe ExecuteSurgicalGuideExportButton global executed giing away processor
					return;

				// The hourglass, antagonist-distance lock and jaw-movement lock stay held across
				// the awaited stop handling below, and are released in reverse order only after
				// the button state is updated.
				using (HourGlassHolder hourGlass = new HourGlassHolder())
				{
					using (DistanceToAntagonistVisualizationLock distanceLock = new DistanceToAntagonistVisualizationLock(true))
					{
						using (JawMovementLock jawLock = new JawMovementLock())
						{
							foreach (Tooth tooth in m_processor.ApplicableTeeth)
							{
								// Every merged part of each applicable tooth is marked with value
								// 1 as pending a save to its output file.
								foreach (ToothPart tp in tooth.GetAllPartsByType(ToothPartTypeCollection.MergedParts))
								{
									tp.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 1);
								}
							}

							// Makes the next HandleAcceptAsync call rerun the resave of all
							// existing merged parts before continuing.
							requireResaveAllExistingPartsInAcceptAsync = true;

							await Handle_m_processor_MergePartsProcessorStopped(m_processor, myMergeRunId);
							updateButtonState();
						}
					}
				}
			}
			catch (UserBreakException) { }
		}


		/// <summary>
		/// Returns true when the control may close and the wizard may go on, and false to keep the
		/// user here; each early return false below is a user cancel or an extra step the user must
		/// take first.
		/// </summary>
		private async Task<bool> HandleAcceptAsync(IProcessorControl processorControl)
        {
            // A merge still running is cancelled first so the accept logic works on a stopped
            // processor.
            if (m_processor != null && IsRunning)
                buttonCancel_Click(null, null);

            // With no merge processor attached there is nothing to finish, so accepting simply
            // closes.
            if (m_processor == null)
                return true;

            // With this setting on, the first accept from the saved-files tab only switches to the
            // next-step tab and returns false, so the user picks a next step; a second accept then
            // runs the full logic below.
            if (DentalData.Config.ApplicationSettings.MergePartsNextInFilesTabSwitchToNextStep &&
                !Terminated && !TerminationPending && !_forcedTermination && IsInsideWizard && tiNextStep.Visibility == Visibility.Visible && tiSavedFiles.IsSelected)
            {
                SwitchToTab(tiNextStep);
                return false;
            }

            if (IsDualScanCase)
            {
                partsToMergeInFixationGuideSelectionControl.UpdateFixationGuideProperty();
            }

            // The resave handler can detach the processor, so m_processor is checked again before
            // it is used.
            if (requireResaveAllExistingPartsInAcceptAsync)
            {
                buttonResaveExistingMergedPartsToFile_Click(null, null);

                if (m_processor == null)
                    return true;
            }

            // Runs the SLM problem panel at most once, and only in auto-run mode.
            if (ApplicationSettings.AutoRun && !_SLMProblemShowPanelIfRequiredCalledOnce)
                SLMProblemShowPanelIfRequired();

            bool wasSetVisualizationFromFreeformConstructionParts = false;
            // A null result counts as continue through GetValueOrDefault(true); only an explicit
            // false keeps the control open.
            bool? showProductionBlank = ShowProductionBlankProcessorControlIfRequired(false, out wasSetVisualizationFromFreeformConstructionParts);
            if (!showProductionBlank.GetValueOrDefault(true))
                return false;

            //import might have switched visibility off, but when the user hits continue, then this is when we want to show all parts!
            foreach (ToothPart tp in m_processor.ApplicableTeeth[0].Jaw.AllPartsOfTypes(new ToothPartTypeCollection(ToothPartType.TfScan, ToothPartType.DentalAcquisitionScan, ToothPartType.CADScan, ToothPartType.CombinationScan)))
            {
                // Scan parts found via the first applicable tooth's jaw, so at least one
                // applicable tooth is required, have their visibility recorded before being forced
                // visible.
                SaveVisibilityFlag(tp, false);

                tp.Visible = true;
            }

            //set visibility again of all parts properly
            if (btnSuprastructure.Visibility == Visibility.Visible && _UpdateInvisibleObjectsDoneForAbutmentOnlyCase && m_ToothPartsSetToInvisible != null)
            {
                // Parts hidden for the abutment-only case become visible again only when the next
                // step is design or freeform merge.
                if (NextStep == NextStepOption.DesignNow || NextStep == NextStepOption.FreeformMerge)
                {
                    foreach (ToothPart tp in m_ToothPartsSetToInvisible)
                    {
                        tp.Visible = true;
                    }
                }
            }

            // When parts were only removed and a new merge could still be started, the user must
            // confirm; Cancel keeps the control open.
            if (ApplicationSettings.ImplantPlanningMode == false && removeButtonClicked && buttonStart.IsEnabled)
            {
                MessageBoxResult result = SolverenMessageBox.Show(ConfigBase.Translation["MergeParts.OnlyRemoveClicked"], ConfigBase.Translation["MergeParts.SureToClearAllMergedModelsQuestion"], MessageBoxButton.OKCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Cancel)
                    return false;
            }

            if (!_forcedTermination)
            {
                // Only implant planning with drill-guide support marks the processor as not to be
                // merged again on reattach; otherwise the flag is set to false, which
                // Processor_Changed also reads as a reattach.
                bool drillGuideProcessorExecutionPossible = ApplicationSettings.ImplantPlanningMode && DentalProcessorDLL.DrillGuideSupported;
                if (drillGuideProcessorExecutionPossible)
                {
                    m_processor.DoNotMergeAgainWhenProcessorIsReattached = true;

                    if (m_processor is SurgicalGuideMergePartsProcessor)
                    {
                        if ((m_processor as SurgicalGuideMergePartsProcessor).HasAndHighlightDetachedParts())
                        {
                            List<MultiMessageBoxItemData> buttonData = new List<MultiMessageBoxItemData>();
                            buttonData.Add(new MultiMessageBoxItemData(
                                ConfigBase.Translation["SurgicalGuideMergePartsProcessor.DetachedParts.Continue"],
                                ConfigBase.Translation["SurgicalGuideMergePartsProcessor.DetachedParts.Continue.Description"],
                                (ImageSource)ConfigBase.Icon["Ok.Icon"]));
                            buttonData.Add(new MultiMessageBoxItemData(
                                ConfigBase.Translation["SurgicalGuideMergePartsProcessor.DetachedParts.Cancel"],
                                ConfigBase.Translation["SurgicalGuideMergePartsProcessor.DetachedParts.Cancel.Description"],
                                (ImageSource)ConfigBase.Icon["Cancel.Icon"]));
                            // Result 0 is the first button, continue; any other result, including
                            // closing the box, aborts the accept.
                            int result = MultiMessageBoxMoveable.Show(
                                ConfigBase.Translation["SurgicalGuideMergePartsProcessor.DetachedParts.Title"],
                                ConfigBase.Translation["SurgicalGuideMergePartsProcessor.DetachedParts.Description"],
                                buttonData);

                            if (result != 0)
                                return false;

                            (m_processor as SurgicalGuideMergePartsProcessor).DeleteDetachedPartsHighlighter();
                        }
                    }
                }
                else
                {
                    m_processor.DoNotMergeAgainWhenProcessorIsReattached = false;
                }
            }

            // Inside a control host dialog the accept ends here, skipping the jaw model-building
            // flag, auto-save and next-step routing.
            if (IsInControlHostDialog)
                return true;

            // Copies the model-building flag reset in Processor_Changed onto the current jaw.
            GetJaw().ModelBuildingRequired = m_processor.ModelBuildingRequiredBeforeStart;

            if (!_forcedTermination)
            {
                // As with the production blank check, a null auto-save result is treated as
                // success.
                bool? autoSaveResult = await AutoSaveScene();

                if (!autoSaveResult.GetValueOrDefault(true))
                    return false;
            }

            if (cbSaveScene.Visibility == Visibility.Visible) // then dont ask again
                DisableSaveScenePrompt = true;

			// When visualization came from freeform construction parts, the production blank
			// processor comes next and the NextStep choice is skipped.
			if (wasSetVisualizationFromFreeformConstructionParts)
			{
				NextProcessorOverride = typeof(ProductionBlankProcessor);

				return true;
			}

            if (!_forcedTermination)
            {
                // Each case either returns directly or breaks to the final return true, usually
                // after setting NextProcessorOverride to pick the following processor.
                switch (NextStep)
                {
                    // Request application close
                    case NextStepOption.LastScene:
                        {
                            // In auto-run with this set of respect-auto-exit flags, the wizard
                            // stays open at this step instead of closing the software.
                            if (ApplicationSettings.AutoRun && IsAutoRunRunningRightNow.GetValueOrDefault(false) && !ApplicationSettings.AutoExit && ApplicationSettings.AutoRunRespectAutoExitWhenWizardIsDone && ApplicationSettings.AutoRunRespectAutoExitWhenWizardIsDoneStopAtMergeAndSelectNextStepAndKeepThemOpen && IsAutoRunRunningRightNow.GetValueOrDefault(false))
                            {
                                return false;
                            }

                            CloseSoftwareAfterThisProcessor = true;
                            return true;
                        }

                    // Request restore to production
                    case NextStepOption.Production:
                        {
                            // Leaving for production also marks the processor so a later reattach
                            // does not merge again.
                            m_processor.DoNotMergeAgainWhenProcessorIsReattached = true;

                            bool? proceedToProduction = true;
                            if (!_forcedTermination)
                                proceedToProduction = ProceedToProduction(this);

                            // True or false is returned as given; a null result breaks out and so
                            // reaches the final return true.
                            if (proceedToProduction != null)
                                return proceedToProduction.Value;

                            break;
                        }

                    // Request execution of model building refinements
                    case NextStepOption.ModelBuilder:
                        {
                            // Clears any override so the default next processor runs, with model
                            // building forced on for the jaw.
                            this.NextProcessorOverride = null;

                            GetJaw().ModelBuildingRequired = true;

                            foreach (ToothPart tp in GetJaw().AllPartsOfTypes(ToothPartTypeCollection.ModelBuilderHelperParts.Join(ToothPartTypeCollection.ModelBuilderResults)))
                            {
                                // Model-builder helper and result parts have their visibility
                                // recorded and are shown so the model builder starts with them
                                // visible.
                                SaveVisibilityFlag(tp, false);

                                tp.Visible = true;
                            }

                            break;
                        }

                    // Request execution of supraastructure processor (button hidden)
                    case NextStepOption.DesignNow:
                        {
                            this.NextProcessorOverride = null;

                            // The parts allowed for the superstructure processor are computed and
                            // handed to the merge processor before continuing.
                            _allowSupraastructureProcessor.PrepareAction();
                            m_processor.m_SupraStructureAllowedForTheseParts = _allowSupraastructureProcessor.m_AllowedForTheseParts;

                            break;
                        }

                    // Request execution of FreeformMergedProcessor due button click (button expert design)
                    case NextStepOption.FreeformMerge:
                        {
                            // When the expert design button is hidden, its options are refreshed;
                            // if none applies, the user is told to pick an option and stays here.
                            if (btnFreeformMerge.Visibility == Visibility.Collapsed)
                            {
                                if (UpdateFreeformMergeButton() == false)
                                {
                                    SolverenNotification.Show(ConfigBase.Translation["PleaseSelectAnOptionToContinue"], Title, MessageBoxImage.Asterisk, true);
                                    return false;
                                }
                            }

                            // Only the exact MergePartsProcessor type, not its subclasses, may
                            // branch to the adapted prosthetic base processor.
                            if (_FreeformAdaptProstheticBaseProcessorAllowed.GetValueOrDefault(false) && m_processor.GetType() == typeof(MergePartsProcessor))
                            {
                                int btnPressed = 0;
                                // Without freeform merge allowed, the choice is forced to 1, the
                                // adapted base; otherwise 0 keeps the freeform merge path, 1 picks
                                // the adapted base, and any other value, including a negative one,
                                // cancels.
                                if (_FreeformMergeProcessorAllowed.GetValueOrDefault(false) == false)
                                {
                                    btnPressed = 1;
                                }
                                else
                                {
                                    btnPressed = MultiMessageBox.Show("SelectNextStepFreeformMergeProcessorQuestion", Window.GetWindow(this), MessageBoxImage.Question, "SelectNextStepFreeformMergeProcessorQuestion.FreeformTeethOrBridges", "SelectNextStepFreeformMergeProcessorQuestion.FreeformAdaptedProstheticBase", "SelectNextStepFreeformMergeProcessorQuestion.Cancel");
                                }                                    

                                if (btnPressed < 0 || btnPressed >= 2)
                                {
                                    return false;
                                }
                                else if (btnPressed == 1)
                                {
                                    this.NextProcessorOverride = typeof(FreeformAdaptedProstheticBaseProcessor);
                                    return true;
                                }
                            }

                            // Freeform merged is the default; in implant planning the exact
                            // processor type picks the matching surgical-guide variant, and any
                            // other type throws only while a debugger is attached.
                            this.NextProcessorOverride = typeof(FreeformMergedProcessor);
                            if (ApplicationSettings.ImplantPlanningMode)
                            {
                                if (m_processor.GetType() == typeof(SurgicalGuideMergeFixationGuideProcessor))
                                    this.NextProcessorOverride = typeof(SurgicalGuideFreeformMergedFixationGuideProcessor);
                                else if (m_processor.GetType() == typeof(SurgicalGuideMergePartsProcessor))
                                    this.NextProcessorOverride = typeof(SurgicalGuideFreeformMergedProcessor);
                                else if (Debugger.IsAttached)
                                    throw new Exception("Dear developer seems something is not handled correctly");
                            }
                            

                            // "false != IsChecked" is true for both checked and indeterminate, so
                            // an indeterminate box with merged parts also just continues.
                            if ((false != checkBoxForSLM.IsChecked) && HasMergedParts)
                            {
                                break;
                            }
                            else if (false == checkBoxForSLM.IsChecked)
                            {
                                // The handlers are detached so setting IsChecked does not raise
                                // them; the handler is then awaited directly and reattached
                                // afterwards, so it runs only once.
                                checkBoxForSLM.Checked -= checkBoxForSLM_changed;
                                checkBoxForSLM.Unchecked -= checkBoxForSLM_changed;

                                checkBoxForSLM.IsChecked = true;

                                var result = await HandleCheckBoxForSLM_changed();

                                checkBoxForSLM.Checked += checkBoxForSLM_changed;
                                checkBoxForSLM.Unchecked += checkBoxForSLM_changed;

                                if (result == RetVal.CANCEL)
                                    return false;

                                break;
                            }

                            // Reached when the SLM box is checked or indeterminate but nothing is
                            // merged yet: a merge is started, and a cancel keeps the control open.
                            var startResult = await Start();
                            if (startResult == RetVal.CANCEL)
                                return false;
                        }
                        break;

                    // Do not continue due user request
                    case NextStepOption.Editor:
                        {
                            // Expert/editor mode aborts the wizard after this processor and shows
                            // the expert mode help.
                            DefautAcceptOrRejectActionOnClose = false;
                            AbortWizardAfterThisProcessor = true;
                            SolverenNotification.Show("ExpertModeHelp", "ExpertMode", false);
                            break;
                        }

                    // Run partial cad software from the selected processor class (usually model reconstruction processor and what could happen there)
                    case NextStepOption.RunPartialCADSoftware:
                        {
                            // Reruns the current processor's type as the next processor after
                            // starting the partial CAD software.
                            NextProcessorOverride = Processor.GetType();
                            RunPartialCADSoftware(this);
                            break;
                        }
                    case NextStepOption.ExecuteOverdentureOption:
                        {
                            // The overdenture and thimble crown options continue only when their
                            // handlers return true; otherwise the control stays open.
                            if (ExecuteOverdentureButton(this) == true )
                                break;
                            return false;
                        }
                    case NextStepOption.ExecuteThimbleCrownScriptOption:
                        {
                            bool result = ThimbleCrownSelectNextStepProcessorControl.HandleAcceptWithDesignThimbleNowCase(this);
                            if (result == true)
                                break;
                            return false;
                        }
                    case NextStepOption.DesignOrthoRestorativeNow:
                    case NextStepOption.SmileDesign:
                    case NextStepOption.DesignVirtualPreparationsNow:
                    case NextStepOption.BridgeSplit:
                        // These options get their next processor from the jaw and the chosen
                        // option.
                        NextProcessorOverride = ApplicableNextStepProcessor(GetJaw(), NextStep);
                        break;
                }
            }

            // Done close current processor control
            return true;
        }

        private static async Task ResetToothPartsToVisibilityIfRequiredAsync(MergePartsProcessorControl ctrl)
        {
        }

        /// <summary>
        /// Returns null when no save was attempted, and otherwise the save result, where true also
        /// suppresses further save prompts.
        /// </summary>
        public async Task<bool?> SaveSceneIfRequiredAsync()
        {
            // Save scene?
            if (!DentalData.Config.ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts)
            {
                // Without the auto-save setting, a save happens only when the save-scene checkbox
                // is visible and checked.
                if (cbSaveScene.Visibility == Visibility.Visible && (cbSaveScene.IsChecked ?? false))
                {
                    // Save scene
                }
				else
					return null;
            }

			// Saving needs the CAD window and a current jaw; if either is missing, null is
			// returned.
			DentalCADWindow cadWindow = DentalCADWindow as DentalCADWindow;
			if (cadWindow == null)
                return null;

			// Check the saved state dirty for the current jaw
			Jaw currentJaw = GetJaw();
			if (currentJaw == null)
				return null;

			// With auto-save on, a jaw that does not need saving is skipped.
			if (DentalData.Config.ApplicationSettings.AutoSaveSceneAfterSavingReconstructionsOrImportantStepts == true &&
				currentJaw.NeedSaveScene == false)
				return null;

			// Set before the awaited save, so it is true even when the save fails or is cancelled.
			didAutoSaveSceneOnce = true;
			// A custom postfix is passed only when it differs from the default; otherwise null is
			// passed.
			bool? saveResult = await AutoSaveSceneToProjectDirForProcessorAsync(false, true, AutoSaveScenePostFix != GetDefaultAutoSaveScenePostFix() ? AutoSaveScenePostFix : null);
			if (saveResult == true)
			{
				DisableSaveScenePrompt = true;
			}

			return saveResult;
        }
	}
}
