using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalData.Config.Articulator;
using DentalHelperLib;
using DentalProcessors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Threading.Tasks;
using DentalBaseDotNet.Extensions.RichTextBox;
using DentalConfig.Template;
using DentalNesting;

namespace DentalProcessorControls
{
    public partial class ArticulatorProcessorControl : IProcessorControl, IAcceptedOrRejected
    {
        /// <summary>
        /// Runs the checked articulator movements in order (protrusion, right laterotrusion, left
        /// laterotrusion, retrusion), then saves their imprints and restores the view. Throws if no
        /// processor is set or no articulator is loaded; a UserBreakException is rethrown to the
        /// caller after clearing AcceptPending.
        /// </summary>
        private async Task Run()
        {
            if (this.m_processor == null)
            {
                throw new Exception("Run() called without processor");
            }
            if (!this.m_processor.IsArticulatorLoaded)
            {
                throw new Exception("Run() called without IsArticulatorLoaded");
            }

            // The timer is stopped so it cannot fire while the movements run.
            if (this.m_Timer != null)
            {
                this.m_Timer.Stop();
            }

            bool wasSucessfulRun = false;

            this.StatusLabel.IsEnabled = true;
            var allTempResultTeethToHide = new List<ToothPart>();

            // Stays null unless this method unchecked the color bar itself, so the finally block
            // only re-checks a box it changed.
            bool? changedStateOfAnatomicDistanceFalseColorbarCheckbox = null;
            if (panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible)
            {
                // if panel is visible checkbox is always set enabled to == VisualizationSettings.getVisualizationSettings().AnatomicDistanceFalseColorBarVisible
                if (this.cb_anatomicDistanceFalseColorBar.IsChecked ?? false)
                {
                    changedStateOfAnatomicDistanceFalseColorbarCheckbox = this.cb_anatomicDistanceFalseColorBar.IsChecked;
                    this.cb_anatomicDistanceFalseColorBar.IsChecked = false;
                }
            }

            // The outer try exists only for its finally: hidden parts, the color bar and IsRunning
            // must be restored even when the inner catch rethrows a UserBreakException.
            try
            {
                try
                {
                    this.asyncHelper.IsRunning = true;


                    this.StatusLabel.Content = ConfigBase.Translation["Articulator.StatuslabelPreparing"];

                    // Pumps render work so the new status text is drawn before the long-running
                    // calls start; the same applies to every later DoWPFRedrawEvents call.
                    VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render);

                    if (this.m_processor != null)
                    {
                        // reset all temporary fields
                        this.m_processor.clearTemporaryArticulatorResults();

                        // try to reset the internal Results back to normal if temporary results were stored 
                        this.m_processor.ClearArticulationTransformations();

                        // do this every time since the user can pick new teeth before start of articulator
                        this.m_processor.UpdateArticulatorJawAndRestorationPartsToToothSelection();


                        // Both sets are read after
                        // UpdateArticulatorJawAndRestorationPartsToToothSelection, so they reflect
                        // the current tooth selection.
                        var IntendedAsRestorationParts = m_processor.PartsThatCurrentlyBehaveLikeReconstructions;
                        var IntendedAsHealthyParts = m_processor.PartsThatCurrentlyBehaveLikeHealthyTeeth;


                        // Only the jaw of the first applicable tooth is walked; an empty
                        // ApplicableTeeth list throws here and is handled by the generic catch.
                        foreach (ToothPart part in m_processor.ApplicableTeeth[0].Jaw.AllParts)
                        {
                            if (this.m_processor.ToothPartTypesIgnoredInArticulator.Contains(part.PartType) ||
                                this.m_processor.IsCurrentlyCompletlyIgnoredPartsInArticulatorSinceLastStart(part))
                            {
                                continue;
                            }

                            // Hides scan or model builder parts that act as restorations and not
                            // as healthy teeth, so they do not take part in the movement.
                            if (!IntendedAsHealthyParts.Contains(part) && IntendedAsRestorationParts.Contains(part) && (ToothPartTypeCollection.ScanData.Contains(part.PartType) || ToothPartTypeCollection.ModelBuilderResults.Contains(part.PartType)))
                            {
                                // Only parts that were visible are hidden and recorded, so the
                                // finally block never shows a part the user had hidden.
                                if (part.Visible)
                                {
                                    part.Visible = false;
                                    allTempResultTeethToHide.Add(part);
                                }
                            }

                        }

                        // Filled only when the save step runs on the GPU, and appended to both the
                        // saving and the finished status text.
                        string additionalInformationTopMessage = "";
                        List<ArticulatorMovementType> movementTypes = new List<ArticulatorMovementType>();

                        if (this.radioButtonProtrusion.IsChecked == true)
                        {
                            // A false result from the hint skips this movement; it is not added to
                            // movementTypes and does not set wasSucessfulRun.
                            if (await this.asyncHelper.callFuncAsync(() => RunArticulatorProcessorShowHint(ArticulatorMovementType.Protrusion, this)))
                            {
                                this.StatusLabel.Content = ConfigBase.Translation["Articulator.StatuslabelProtrusionExe"];

                                VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render);
                                if (this.m_processor != null)
                                {
                                    // The slider value is read on the UI thread before the lambda
                                    // is handed to callFuncAsync.
                                    float steps = (float)this.ProtrusionRunLengthSlider.Value;
                                    await this.asyncHelper.callFuncAsync(() => this.m_processor.executeProtrusionMovement(steps));
                                    movementTypes.Add(ArticulatorMovementType.Protrusion);
                                    wasSucessfulRun = true;
                                }
                            }
                        }

                        if (this.radioButtonLaterotrusionR.IsChecked == true)
                        {
                            if (await this.asyncHelper.callFuncAsync(() => RunArticulatorProcessorShowHint(ArticulatorMovementType.LaterotrusionRight, this)))
                            {
                                this.StatusLabel.Content = ConfigBase.Translation["Articulator.StatuslabelLaterotrusionRightExe"];

                                VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render);

                                if (this.m_processor != null)
                                {
                                    float steps = (float)this.LaterotrusionRightRunLengthSlider.Value;
                                    await this.asyncHelper.callFuncAsync(() => this.m_processor.executeLaterotrusionRightMovement(steps));
                                    movementTypes.Add(ArticulatorMovementType.LaterotrusionRight);
                                    wasSucessfulRun = true;
                                }
                            }
                        }

                        if (this.radioButtonLaterotrusionL.IsChecked == true)
                        {
                            if (await this.asyncHelper.callFuncAsync(() => RunArticulatorProcessorShowHint(ArticulatorMovementType.LaterotrusionLeft, this)))
                            {

                                this.StatusLabel.Content = ConfigBase.Translation["Articulator.StatuslabelLaterotrusionLeftExe"];

                                VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render);

                                if (this.m_processor != null)
                                {
                                    float steps = (float)this.LaterotrusionLeftRunLengthSlider.Value;
                                    await this.asyncHelper.callFuncAsync(() => this.m_processor.executeLaterotrusionLeftMovement(steps));
                                    movementTypes.Add(ArticulatorMovementType.LaterotrusionLeft);
                                    wasSucessfulRun = true;

                                }

                            }


                        }

                        if (this.radioButtonRetrusion.IsChecked == true)
                        {
                            double? oldBennettLeftAngle = null;
                            double? oldBennettRightAngle = null;

                            // Zero Bennett angles are applied only when this setting is on and
                            // CollapseBennettAngle is off; the restore step below checks the same
                            // condition.
                            bool retrusionWithZeroBennettAngleEnabled = ArticulatorParameters.getArticulatorSettings().ExecuteRetrusionWithZeroBennettAngle;
                            bool collapseBennettAngle = ArticulatorParameters.getArticulatorSettings().CollapseBennettAngle;

                            // if we are in execute retrusion with zero bennet angle mode -> temporarily set the bennett angles to zero
                            if (retrusionWithZeroBennettAngleEnabled && !collapseBennettAngle)
                            {
                                // Saved only if an angle is above zero, so the old values stay
                                // null when nothing was overwritten and the restore step is
                                // skipped.
                                if ((this.BennettLeftSlider.Value ?? 0) > 0 || (this.BennettRightSlider.Value ?? 0) > 0)
                                {
                                    oldBennettLeftAngle = this.BennettLeftSlider.Value;
                                    oldBennettRightAngle = this.BennettRightSlider.Value;

                                    this.BennettLeftSlider.Value = 0;
                                    this.BennettRightSlider.Value = 0;
                                }
                            }

                            if (await this.asyncHelper.callFuncAsync(() => RunArticulatorProcessorShowHint(ArticulatorMovementType.Retrusion, this)))
                            {
                                this.StatusLabel.Content = ConfigBase.Translation["Articulator.StatuslabelRetrusionExe"];

                                VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render);

                                if (this.m_processor != null)
                                {
                                    float steps = (float)this.RetrusionRunLengthSlider.Value;
                                    await this.asyncHelper.callFuncAsync(() => this.m_processor.executeRetrusionMovement(steps));
                                    movementTypes.Add(ArticulatorMovementType.Retrusion);
                                    wasSucessfulRun = true;
                                }
                            }


                            // restore the bennett angles to the old values if they were overwritten
                            if (retrusionWithZeroBennettAngleEnabled && !collapseBennettAngle)
                            {
                                // Setting the sliders back marks the parameters as changed, so the
                                // flag read before is written back to keep the temporary zeroing
                                // invisible to it.
                                if (oldBennettLeftAngle != null || oldBennettRightAngle != null)
                                {
                                    bool parameterChanged = this.m_processor.isParameterChanged();
                                    this.BennettLeftSlider.Value = oldBennettLeftAngle;
                                    this.BennettRightSlider.Value = oldBennettRightAngle;
                                    this.m_processor.setParameterChanged(parameterChanged); // undo change of articulator parameters flag
                                }
                            }
                        }

                        // Saving is gated by its own hint and runs even when no movement ran;
                        // movementTypes may then be empty.
                        if (await this.asyncHelper.callFuncAsync(() => RunArticulatorProcessorShowHint(ArticulatorMovementType.NormalClosureFromRetrusion, this)))
                        {

                            // The GPU hint is added only when both GPU settings are on and the
                            // viewer supports the GPU range image renderer.
                            if ((DentalData.Config.ApplicationSettings.Articulator_ImprintGenerationOnGPU &&
                                 DentalData.Config.ApplicationSettings.RangeImageGPU) &&
                                Viewer.RangeImageGPURendererSupportedGlobally)
                            {
                                string additional = ConfigBase.Translation[
                                    "Articulator_ImprintGenerationOnGPUShortHint"];
                                if (!string.IsNullOrWhiteSpace(additional))
                                {
                                    additionalInformationTopMessage += " (" + additional + ")";
                                }

                            }


                            this.StatusLabel.Content =
                                ConfigBase.Translation["Articulator.StatuslabelSaving"] +
                                additionalInformationTopMessage;


                            VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render);

                            if (this.m_processor != null)
                            {
                                // save render to disk, and correct ToothParts to clean scan and texture, and empty results
                                using (new BenchmarkToken("RunSaveTemporaryResultsThreadOnMovementTypes"))
                                {
                                    await this.asyncHelper.callFuncAsync(() =>
                                    {
                                        this.m_processor.saveTemporaryArticulatorResultsToTargetImages(
                                            movementTypes, ApplicationSettings.Configuration.ArticulatorExports.ChangeMarginlineGeometryToNewMovementType,
                                            DentalData.Config.CalibrationParameters.getCalibrationParameters().SaveCalibrationImageData);
                                    });

                                    // Accept is enabled only if at least one movement actually
                                    // ran, not just because the save step completed.
                                    if (wasSucessfulRun)
                                    {
                                        this.AcceptEnabled = true;
                                    }

                                    // show changes directly after calculation
                                    this.MarkScansAsHavingArticulatorTemporaryResults("RunTemporaryResultsSaved");
                                }

                            }


                        }

                        this.StatusLabel.Content =
                            ConfigBase.Translation["Articulator.StatuslabelFinished"] +
                            additionalInformationTopMessage;

                        // Set even when every hint declined, as long as no exception occurred.
                        this.ArticulatorRan = true;

                        VisualTreeConfigurator.DoWPFRedrawEvents(DispatcherPriority.Render);
                    }

                }
                catch (ToothProcessorException ex)
                {
                    foreach (string reason in ex.Reasons)
                    {
                        SolverenMessageBox.Show(reason);
                    }


                    this.m_processor.ProcessorExceptionReset();
                    this.AcceptPending = false;
                }
                // user cancelled check processor interface for the right exception to throw
                catch (UserBreakException e)
                {
                    this.AcceptPending = false;
                    // Rethrown so the caller sees the cancellation; AcceptPending is cleared first
                    // so the finally block does not accept.
                    throw e;
                }
                catch (Exception ex)
                {
                    // When the user cancelled, the error is passed with the flag off and a cancel
                    // message is shown instead of the error text.
                    ErrorReporting.HandleException(ex, !this.cancelled);

                    if (this.cancelled)
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["Articulator.CancelledDuringExecutionMessage"]);
                    }
                    else
                    {
                        SolverenMessageBox.Show(ConfigBase.Translation["Articulator.ErrorDuringExecution"] +
                                           " ErrorMessage:" + ex.Message);
                    }

                    this.AcceptPending = false;
                }
            }
            finally
            {
                foreach (var part in allTempResultTeethToHide)
                {
                    part.Visible = true;
                }

                // Re-checked only if the panel is still visible, since the system may toggle the
                // bar for images.
                if (changedStateOfAnatomicDistanceFalseColorbarCheckbox != null &&
                    panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible)
                {
                    // if the user showed the bar reset it, else we wont reset it - because maybe the system has turned it on / off artificially for images
                    this.cb_anatomicDistanceFalseColorBar.IsChecked =
                        changedStateOfAnatomicDistanceFalseColorbarCheckbox;
                }

                this.asyncHelper.IsRunning = false;
                // A pending accept runs only after IsRunning is cleared; every catch branch clears
                // AcceptPending, so this fires only after a run that did not fail.
                if (this.AcceptPending)
                {
                    this.Accept();
                }
            }
        }


        /// <summary>
        /// Updates the articulator from the current selection and marks its parameters as changed.
        /// A UserBreakException is swallowed and leaves the flag unchanged; the method returns true
        /// on both paths.
        /// </summary>
        private async Task<bool> UpdateArticulatorFromSelectionAndSetParameterChanged()
        {
            try
            {
                await this.UpdateArticulatorFromSelection(this);
                this.m_processor.setParameterChanged(true);
                return true;
            }
            catch (UserBreakException e)
            {

            }

            return true;
        }
    }
}
