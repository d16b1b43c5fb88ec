/*
 * Reacts to the SLM checkbox being toggled by switching the processor between milling and
 * laser-melting merge modes. A running processor is cancelled and its parts cleared first; if it
 * cannot be cancelled, the toggle is dropped. When the desired mode differs from the processor's,
 * existing results are cleared and the run restarts through Start if the Start button allows it.
 * If the user declines clearing, the checkbox is set back to the processor's mode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalHelperLib;
using GalaSoft.MvvmLight.Messaging;
using DentalData;

namespace DentalProcessorControls
{
    public partial class MergePartsProcessorControl : IProcessorControl ,INextStepOption
    {
        /// <summary>
        /// A user break is swallowed because an async void handler has no caller to pass it to.
        /// </summary>
        async void checkBoxForSLM_changed(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                await HandleCheckBoxForSLM_changed();
            }
            catch (UserBreakException)
            {
            }
        }

        async System.Threading.Tasks.Task<RetVal> HandleCheckBoxForSLM_changed()
        {
            // change milling
            var otherExists = this.m_processor != null && this.m_processor.IsRunning;
            // The handler acts only after the prepare action has finished, the controls exist, and
            // SLM is neither impossible nor required; otherwise it just refreshes the buttons.
            if (this._prepareControlActionFinished && this.buttonCancel != null && !this.SLMimpossible && !this.SLMRequired)
            {
                bool teethWasCleared = false;
                if (otherExists)
                {
                    using (new HourGlassHolder())
                    {
                        // A disabled Cancel button means the running processor cannot be stopped,
                        // so the toggle is abandoned.
                        if (this.buttonCancel.IsEnabled)
                        {
                            this.buttonCancel_Click(null, null);


                            this.buttonClearExisting_Click(this.m_processor, null);
                            if (this.m_processor == null)
                                return RetVal.Cancel;
                            teethWasCleared = true;

                        }
                        else
                        {
                            return RetVal.Cancel;
                        }
                    }
                }

                // With the box unchecked the desired mode is milling (true); with it checked it is
                // laser melting (false), unless the debugging setting forces milling.
                bool setState = (!this.checkBoxForSLM.IsChecked.GetValueOrDefault(false) || DentalData.Config.ApplicationSettings.MergePartsLaserMeltingDisabledForDebugging);
             
                if (this.m_processor != null && (this.m_processor.MergeMeshesForMilling != setState || teethWasCleared))
                {
                    // ClearExisting returning false means the existing results were kept, so the
                    // checkbox is reverted instead of changing the mode.
                    if (!teethWasCleared && !this.ClearExisting(null, false))
                    {
                        if (this.m_processor == null)
                            return RetVal.Cancel;

                        // The handlers are detached so that setting IsChecked raises no nested
                        // toggle; the direct call below then re-evaluates with the reverted value.
                        this.checkBoxForSLM.Checked -= this.checkBoxForSLM_changed;
                        this.checkBoxForSLM.Unchecked -= this.checkBoxForSLM_changed;
                        this.checkBoxForSLM.IsChecked = !this.m_processor.MergeMeshesForMilling;
                        await HandleCheckBoxForSLM_changed();
                        this.checkBoxForSLM.Checked += this.checkBoxForSLM_changed;
                        this.checkBoxForSLM.Unchecked += this.checkBoxForSLM_changed;
                        return RetVal.Cancel;
                    }

                    if (this.m_processor == null)
                        return RetVal.Cancel;

                    // The run is restarted only when Start is currently allowed; otherwise only
                    // the button state is refreshed.
                    if (this.buttonStart.IsEnabled)
                    {
                        using (var HourGlassHolder = new DentalBaseDotNet.HourGlassHolder())
                        {
                            return await this.Start();
                        }
                    }
                    else
                    {
                        using (new HourGlassHolder())
                        {
                            this.updateButtonState();
                        }
                        return RetVal.Cancel;
                    }
                }
            }
            this.updateButtonState();
            return RetVal.OK;
        }
    }
}
