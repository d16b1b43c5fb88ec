/*
 * Starts a merge-parts run from the Start button or from code. It first refuses to run when there
 * is no processor, when one is already running, or when a prepare action is still busy. It then
 * resets the error and button state and matches the processor's milling merge mode to the SLM
 * checkbox, clearing existing parts if the mode changed. When the processor has applicable teeth,
 * it hands RunMergeParts to AsyncAwaitHelper. ProcessorSettingsBackup restores the processor
 * settings afterwards, and a finally block resets the helper's handler and async flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalHelperLib;
using DentalData;

namespace DentalProcessorControls
{
    public partial class MergePartsProcessorControl : IProcessorControl, INextStepOption
    {
        /// <summary>
        /// An async void event handler has no caller to catch a user break, so UserBreakException
        /// is swallowed here; any other exception still propagates.
        /// </summary>
        public async void Start(object sender, RoutedEventArgs e)
        {
            try
            {
                await this.Start();
            }
            catch (UserBreakException)
            {
            }
        }
        public async Task<RetVal> Start()
        {
            // In this guard case nothing is reset and only the buttons are refreshed, so an
            // ongoing run or prepare action keeps its state.
            if (this.m_processor == null || this.m_processor.IsRunning || this.IsPrepareActionRunWithoutThreadRunning.GetValueOrDefault(false))
            {
                updateButtonState();
                return RetVal.Cancel;
            }

            if (DentalData.Config.ApplicationSettings.ImplantPlanningMode)
                SurgicalGuideOutputManager.Instance(GetJaw()).DeleteSurgicalGuideOutputDataFromProjectDir();

            // m_errorOccured stays null unless applicable teeth are found below; it becomes false
            // only when a run actually begins.
            this.IsPrepareActionRunWithoutThreadRunning = null;
            this.m_errorOccured = null;
            this.AcceptEnabled = false;
            this.buttonStart.IsEnabled = false;
            this.removeButtonClicked = false;
            ((IProcessor)this.m_processor).ProcessorExceptionReset();

            using (new HourGlassHolder())
            {
                if (!this.m_processor.IsRunning)
                {
                    this.SLMProblemsWarningPanel.Visibility = Visibility.Collapsed;
                    // MergeMeshesForMilling is the inverse of the SLM checkbox: with the box
                    // checked the desired value is false, so a processor still set to true counts
                    // as a mode change.
                    bool mergeModeChanged = this.m_processor.MergeMeshesForMilling != !this.checkBoxForSLM.IsChecked.GetValueOrDefault(false);
                    this.m_processor.MergeMeshesForMilling = !this.checkBoxForSLM.IsChecked.GetValueOrDefault(false);
                    if (mergeModeChanged)
                    {
                        // Clearing existing parts can leave m_processor null, so the next line
                        // checks it before going on.
                        this.buttonClearExisting_Click(this.m_processor, null);
                        if (this.m_processor == null)
                            return RetVal.Cancel;
                    }

                    // With no applicable teeth nothing runs, and the method still returns OK.
                    if (((IProcessor)this.m_processor).ApplicableTeeth.Count > 0)
                    {
                        using (new HourGlassHolder())
                        {
                            this.m_errorOccured = false;
                            // The locks are created only on the first run and are kept in fields
                            // for later runs.
                            if (this.m_DistanceToAntagonistVisualizationLock == null)
                                this.m_DistanceToAntagonistVisualizationLock = new DistanceToAntagonistVisualizationLock(true);
                            if (this.m_JawMovementLock == null)
                                this.m_JawMovementLock = new JawMovementLock();
                            // Pending enlarged-part slider values are written to the teeth before
                            // the run so that it uses them; resetting the flag stops them being
                            // written again.
                            if (this.requireStoreSaveAdditionalEnlargedPartSlidersToTeeth)
                            {
                                this.StoreSaveAdditionalEnlargedPartSlidersToTeeth();
                                this.requireStoreSaveAdditionalEnlargedPartSlidersToTeeth = false;
                            }
                            if (this.IsBiteSplintToothCase)
                                this.IsBiteSplintToothCaseStoreParametersToTeeth();
                            this.m_processor.DoNotRaiseMergePartsProcessorStopped = null;

                            using (new DentalHelperLib.IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(this.m_processor))
                            {
                                try
                                {
                                    // Removing the handler before adding it keeps a single
                                    // subscription when Start is called repeatedly.
                                    this.AsyncAwaitHelper.OnIsRunningChanged -= this.AsyncAwaitHelper_OnIsRunningChanged;
                                    this.AsyncAwaitHelper.OnIsRunningChanged += this.AsyncAwaitHelper_OnIsRunningChanged;
                                    ProcessorAsyncSettings.ShowBusyControlWhileRunning = false;
                                    m_processor.NextRunWithoutThread = true;
                                    // Either switch on the command line, matched without regard to
                                    // case, turns off async execution for this run.
                                    AsyncAwaitHelper.AsyncEnabled = !Environment.CommandLine.ToLowerInvariant().Contains("/MergePartsWithoutThread".ToLowerInvariant()) &&
                                                                   !Environment.CommandLine.ToLowerInvariant().Contains("/MergePartsSingleThreaded".ToLowerInvariant());

                                    await this.AsyncAwaitHelper.callFuncAsync(RunMergeParts);
                                }
                                catch (UserBreakException ex)
                                {
                                    // The user break is rethrown when the helper is gone or was
                                    // rejected; otherwise it becomes a UserBreak result for the
                                    // caller.
                                    if (this.AsyncAwaitHelper == null || this.AsyncAwaitHelper.Rejected)
                                        throw (ex);
                                    else
                                        return RetVal.UserBreak;
                                }
                                finally
                                {
                                    // Async is turned back on here so that a command-line switch
                                    // only affects this run.
                                    if (this.AsyncAwaitHelper != null)
                                    {
                                        this.AsyncAwaitHelper.OnIsRunningChanged -= this.AsyncAwaitHelper_OnIsRunningChanged;
                                        this.AsyncAwaitHelper.AsyncEnabled = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // at this stage no processor running so the ControllButtons should be updated.
            updateButtonState();
            return RetVal.OK;
        }
    }
}
