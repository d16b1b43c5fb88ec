/*
 * Handles a click on the anatomic split crown minimum thickness checkbox. When that tab is shown
 * and creation is wanted, it writes the slider value as a construction parameter on each
 * applicable tooth and then awaits the creation step over those teeth, with cancelling allowed.
 */
using DentalConfig;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models.Interface;
using System;
using System.Windows.Controls;
using CheckBox = System.Windows.Controls.CheckBox;
using Control = System.Windows.Controls.Control;
using DockPanel = System.Windows.Controls.DockPanel;
using MenuItem = System.Windows.Controls.MenuItem;
using UserControl = System.Windows.Controls.UserControl;
#region

using DentalProcessorControls.Utility;

#endregion

namespace DentalProcessorControls;

public partial class FreeformProcessorControl
{

    private async void chkAnatomicSplitCrownMinThickness_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // The backup's using block wraps all the steps below, so it is disposed when the handler
        // leaves, whether the run finishes or is cancelled.
        using (new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup((IProcessor)m_processor))
        {
            // A UserBreakException is caught and ignored, so cancelling ends the handler quietly.
            try
            {
                // The clicked checkbox is the control swapped for a helper control during the run.
                ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = sender as System.Windows.FrameworkElement;
                ProcessorAsyncSettings.EnableCancel = true;

                // If either flag is false, nothing else happens beyond the settings changes.
                if (IsAnatomicSplitCrownMinThicknessTabShown && ShouldCreateAnatomicSplitCrownMinThickness)
                {
                    ((IProcessor)m_processor).ApplicableTeeth.ForEach(
                        t => t.SetConstructionParam(ConstructionParam.DCTYPE_FF_ANATOMIC_SPLIT_CROWN_MIN_THICKNESS, sldAnatomicSplitCrownMinThickness.Value));

                    // The parameters are set first so that the creation step sees the current
                    // slider value on every tooth.
                    await AsyncAwaitHelper.callFuncAsync(() =>
                        IProcessor.RunOnTeeth(((IProcessor)m_processor).ApplicableTeeth,
                            CreateAnatomicSplitCrownMinThickness));
                }


            }
            catch (UserBreakException)
            {
            }
        }
    }

}
