/*
 * Commits the crown-bottom control's pending undercut and tool settings to the processor and
 * finalizes the result. The Apply button path copies slider and checkbox values into the
 * construction parameters of the applicable teeth, then runs PrepareAction and FinalizeAction off
 * the UI thread and refreshes the button states and the undercut view. The closing path flushes
 * pending timer ticks and forces three finalize flags on for the run. It then reruns that apply or
 * calls FinalizeAction alone, restores the flags, and cleans up, with an optional autosave. The
 * tab mouse handlers ask before leaving the undercut tab with unapplied changes.
 */
namespace DentalProcessorControls
{
    using DentalBaseDotNet;
    using DentalData;
    using DentalData.Config;
    using DentalHelperLib;
    using DentalProcessors;
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;

    public partial class CrownBottomProcessorControl : IProcessorControl, IAngleEditToothPartCreator
    {
        /// <summary>
        /// what update should automatically be made, if not manually done
        /// </summary>
        public enum AngleUpdateType
        {
            /// <summary>
            /// none
            /// </summary>
            None = 0,
            /// <summary>
            /// just update the selected tooth
            /// </summary>
            SelectedTooth = 1,
            /// <summary>
            /// update the corresponding bridge connectors
            /// </summary>
            AveragePerBridge = 2
        }

        /// <summary>
        /// Returns false only when ShowProcessorExceptionErrors reports errors after finalizing,
        /// which skips cleanup, hiding and autosave. Every other completed run returns true.
        /// </summary>
        private async Task<bool> _ApplyCurrentChanges(bool finalize_and_close_button_clicked, object sender, RoutedEventArgs e)
        {
            // Clears errors left from an earlier run and re-enables Apply, so the branch below
            // reruns the full apply instead of finalizing alone.
            if (this.ShowProcessorExceptionErrors() == true)
            {
                m_processor.ProcessorExceptionReset();
                ApplyButton.IsEnabled = true;
            }

            using (HourGlassHolder hourGlassHolder = new HourGlassHolder())
            {
                // A running timer still holds a deferred update, so its tick runs now to keep that
                // update. The timer is then stopped so it cannot fire during finalizing.
                if (m_Timer != null)
                {
                    if (m_Timer.IsEnabled)
                        m_Timer_Tick(null, null);
                    m_Timer.Stop();
                }

                if (m_Timer2 != null)
                {
                    if (m_Timer2.IsEnabled)
                        m_Timer_Tick2(null, null);
                    m_Timer2.Stop();
                }

                // Each of the three finalize flags is saved and forced to true for this run. The
                // finally block restores them even if applying throws, provided Processor is still
                // set.
                bool old_Processor_m_FinalizeActionCallsReadaptModels = ((CrownBottomProcessor)Processor).m_FinalizeActionCallsReadaptModels;
                ((CrownBottomProcessor)Processor).m_FinalizeActionCallsReadaptModels = true;
                bool old_Processor_m_FinalizeActionBlocksOutCementGapIfNecessary = ((CrownBottomProcessor)Processor).m_FinalizeActionBlocksOutCementGapIfNecessary;
                ((CrownBottomProcessor)Processor).m_FinalizeActionBlocksOutCementGapIfNecessary = true;
                bool old_Processor_m_FinalizeActionForceCreateMinThicknessMarkers = ((CrownBottomProcessor)Processor).m_FinalizeActionForceCreateMinThicknessMarkers;
                ((CrownBottomProcessor)Processor).m_FinalizeActionForceCreateMinThicknessMarkers = true;

                try
                {
                    //Part I: Apply changes, if some findings have not been directly applied, eg. insertion axis changed, automatic detection/variant operation or user edit of undercut areas individually.
                    if (ApplyButton.IsEnabled)
                    {
                        // Passing true turns off DisableVisualizePreparationMarginUndercutProblems
                        // during that finalize and stops the undercut view from being reshown.
                        await ApplyCurrentChanges(true, null, null);
                    }
                    else
                    {
                        //Also need to check for block out gap, if none of the two cases above occurred.
                        await AsyncAwaitHelper.callFuncAsync(() =>
                        {
                            try
                            {
                                // With nothing left to apply, FinalizeAction still runs so the
                                // forced flags take effect, for example blocking out the cement
                                // gap.
                                m_processor.FinalizeAction();
                            }
                            catch (DentalBaseDotNet.UserBreakException)
                            {
                                // A user cancel inside the worker cancels the watchdog and is
                                // swallowed, so the lambda still returns true.
                                WatchDog?.CancelAsync();
                            }
                            return true;
                        });
                    }
                    // Refreshes the cement-gap block-out button, since finalizing may have changed
                    // whether a block-out is still needed.
                    updateBtnBlockOutCementGapNow();
                }
                finally
                {
                    if (Processor != null)
                    {
                        ((CrownBottomProcessor)Processor).m_FinalizeActionCallsReadaptModels = old_Processor_m_FinalizeActionCallsReadaptModels;
                        ((CrownBottomProcessor)Processor).m_FinalizeActionBlocksOutCementGapIfNecessary = old_Processor_m_FinalizeActionBlocksOutCementGapIfNecessary;
                        ((CrownBottomProcessor)Processor).m_FinalizeActionForceCreateMinThicknessMarkers = old_Processor_m_FinalizeActionForceCreateMinThicknessMarkers;
                    }
                }

                // Errors are checked again after the flags are restored, because finalizing can
                // raise new processor exceptions.
                if (this.ShowProcessorExceptionErrors() == true)
                    return false;
                // The brushes are stored first, because CleanUpAfterProcessorControlClosed runs
                // next.
                if (m_processor != null)
                    StoreBrushsInCrownBottomMetaDataForFutureUse();

                if (m_processor != null)
                    m_processor.CleanUpAfterProcessorControlClosed();

                if (IsInsideWizard && m_processor != null)
                {
                    Jaw jaw = m_processor.GetJaw();
                    if (jaw != null)
                    {
                        // necessary because window is closed, but wizard is continuing.
                        foreach (var part in jaw.AllPartsOfTypes(ToothPartTypeCollection.BiteRegisterParts))
                        {
                            // Hides the bite register parts, because the control closes while the
                            // wizard keeps showing the jaw.
                            part.Visible = false;
                        }
                    }
                }

                //Part III: Save this processing state in this scene.
                if (ApplicationSettings.AutoSaveSceneOnImportantSteps && IsInsideWizard)
                {
                    // The autosave runs only when GetApplicableTeeth reports zero applicable teeth
                    // through its out parameter.
                    int nrApplicableTeeth = 0;
                    m_processor.GetApplicableTeeth(m_processor.Teeth, out nrApplicableTeeth);
                    if (nrApplicableTeeth == 0)
                        await AutoSaveSceneToProjectDirForProcessorAsync(true, true);
                }
            }
            return true;
        }

        /// <summary>
        /// This is an async void handler, so exceptions it does not catch escape into the UI
        /// dispatcher. Only UserBreakException is swallowed.
        /// </summary>
        private async void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await ApplyCurrentChanges(false, sender, e);
            }
            catch (UserBreakException)
            {
                //Message box already displayed.
                //And since main processor should not be aborted when the user cancels the operation here, we drop the exception.
            }
        }

        /// <summary>
        /// Writes the UI values into the processor, runs prepare and finalize, and then sets Apply,
        /// the block-out button and the undercut view from the outcome.
        /// </summary>
        private async Task ApplyCurrentChanges(bool calledBecauseControlWantsToCloseWithAccept, object sender, RoutedEventArgs e)
        {
            // Both timers are stopped so that no pending tick overwrites parameters while they are
            // written and processed.
            m_Timer.Stop();
            m_Timer2.Stop();

            // The slider value is written as one shared value to all applicable teeth.
            m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.MaxUndercut, DiameterSlider.Value);
            // This test is true whenever the checkbox is not in its indeterminate state. The loop
            // keeps the auto-adapted-radius mode as it is and sets every other tooth to the
            // checkbox state.
            if (checkBoxAnticipateMilling.IsChecked.HasValue)
            {
                foreach (var applicableTooth in m_processor.ApplicableTeeth)
                {
                    if (m_processor.GetConstructionParam(applicableTooth, ConstructionParam.AnticipateMilling) != (int)AnticipateMilling.UnderAutoAdaptedRadiusOptimization)
                    {
                        // For example, with the box checked a tooth stored as 0 becomes 1, while a
                        // tooth in the auto-adapted-radius mode keeps its value.
                        m_processor.SetConstructionParam(applicableTooth, ConstructionParam.AnticipateMilling, checkBoxAnticipateMilling.IsChecked.Value ? 1 : 0);
                    }
                }
            }

            m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.UndercutOffset, UntouchableSlider.Value);
            m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.UntouchableAngle, undercutAngleSlider.Value);
            // The flat-tool settings are written only when the checkbox is visible and enabled. An
            // indeterminate checkbox leaves FlatTool unchanged. The percentage is written only
            // when the box is checked and the slider is visible, enabled and has a value.
            if (checkBoxFlatTool.Visibility == Visibility.Visible && checkBoxFlatTool.IsEnabled == true)
            {
                if (checkBoxFlatTool.IsChecked != null)
                    m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.FlatTool, checkBoxFlatTool.IsChecked.Value ? 1 : 0);
                if (checkBoxFlatTool.IsChecked == true && sliderFlatToolPercentage.Visibility == Visibility.Visible && sliderFlatToolPercentage.IsEnabled == true)
                {
                    if (sliderFlatToolPercentage.Value != null)
                        m_processor.SetCommonParameterForApplicableTeeth(ConstructionParam.USER_FlatToolPercentage, sliderFlatToolPercentage.Value.Value);
                }
            }

            using (var hourGlassHolder = new HourGlassHolder())
            {
                await AsyncAwaitHelper.callFuncAsync(() =>
                {
                    // The exception state is reset so that the error test after this block
                    // reflects only this run.
                    m_processor.ProcessorExceptionReset();
                    m_processor.PrepareAction();
                    // If the watchdog was cancelled during PrepareAction, FinalizeAction is
                    // skipped and the flags below stay untouched.
                    if (m_processor.WatchDog != null && m_processor.WatchDog.CancellationPending)
                        return;
                    // The visualization flag is saved and restored afterwards. The cement-gap flag
                    // is forced on for this finalize and then set to false, not back to its
                    // earlier value.
                    bool oldDisableVisualizePreparationMarginUndercutProblems = ((CrownBottomProcessor)Processor).DisableVisualizePreparationMarginUndercutProblems;
                    ((CrownBottomProcessor)Processor).m_FinalizeActionBlocksOutCementGapIfNecessary = true;
                    if (calledBecauseControlWantsToCloseWithAccept)
                        ((CrownBottomProcessor)Processor).DisableVisualizePreparationMarginUndercutProblems = false;
                    m_processor.FinalizeAction();
                    ((CrownBottomProcessor)Processor).m_FinalizeActionBlocksOutCementGapIfNecessary = false;
                    ((CrownBottomProcessor)Processor).DisableVisualizePreparationMarginUndercutProblems = oldDisableVisualizePreparationMarginUndercutProblems;
                });
            }

            // Apply stays enabled after an error, or when any visible applicable tooth has neither
            // an edited nor a detected preparation line and so still needs work.
            if (m_processor.ProcessorException != null && m_processor.ProcessorException.Error)
            {
                ApplyButton.IsEnabled = true;
                ShowProcessorExceptionErrors();
            }
            else if (m_processor.ApplicableTeeth.Exists(t => m_processor.VisibleForSelection(t) == true && t.EditedPreparationLine == null && t.DetectedPreparationLine == null))
                ApplyButton.IsEnabled = true;
            else
                ApplyButton.IsEnabled = false;

            updateBtnBlockOutCementGapNow();

            // The undercuts are redrawn only when the undercut tab is selected, its button is
            // checked (an unset value counts as checked) and the control is not closing. Otherwise
            // an undercut view shown earlier is switched off.
            if (undercutTabItem != null && undercutTabItem.IsSelected == true && ShowUndercutsButton != null && ShowUndercutsButton.IsChecked.GetValueOrDefault(true) == true && !calledBecauseControlWantsToCloseWithAccept)
                checkBoxShowUndercuts(null, null);
            else if (showed_undercuts)
            {
                UndercutVisualization.DisableUndercutVisualizationForTeeth(m_processor.ApplicableTeeth, m_processor.GetCrownBottomTypesOfApplicableTeeth());
                showed_undercuts = false;
            }

            // The backup of the undercut tab's parameters is retaken so that it matches the values
            // just applied.
            if (undercutTabItem != null && undercutTabItem.IsSelected == true)
                UndercutTab_StoreBackupParameter();
        }

        /// <summary>
        /// When the setting is on and the undercut tab has unapplied changes, the user is asked
        /// before leaving it. A false answer marks the click handled, which cancels the tab switch;
        /// true or null selects the cement-gap tab directly.
        /// </summary>
        private async void cementGapTabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ApplicationSettings.CrownBottomShowUndercutLeaveWithoutApplyMessageBox && this._lastUsedTabItem == this.undercutTabItem && ApplyButton.IsEnabled)
            {
                bool? result = await UndercutTab_ShowMessageAndHandleAccordingSelection();
                if (result == false)
                    e.Handled = true;
                else
                    this.cementGapTabItem.IsSelected = true;
            }
        }

        /// <summary>
        /// The same guard for the border tab: a false answer keeps the undercut tab, and any other
        /// answer selects the border tab.
        /// </summary>
        private async void borderTabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ApplicationSettings.CrownBottomShowUndercutLeaveWithoutApplyMessageBox && this._lastUsedTabItem == this.undercutTabItem && ApplyButton.IsEnabled)
            {
                bool? result = await UndercutTab_ShowMessageAndHandleAccordingSelection();
                if (result == false)
                    e.Handled = true;
                else
                    this.borderTabItem.IsSelected = true;
            }
        }
    }
}
