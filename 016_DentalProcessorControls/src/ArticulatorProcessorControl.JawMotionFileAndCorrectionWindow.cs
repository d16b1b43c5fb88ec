/*
 * Loads a jaw-motion measurement file into the articulator control, and tears down the jaw
 * correction window when it closes. The load handler shows a file dialog and parses the chosen
 * file. It stops on a parse failure or on any result other than dental_measurement, and otherwise
 * clears earlier motion data, applies facebow data when the coordinate system is axis_orbital, and
 * then applies the articulator settings. The closing handler saves or restores plane parameters
 * according to the correction outcome, disposes the correction control and restores this control's
 * UI state. It then re-runs the articulator update unless cancelled, and calls Accept if an accept
 * is still pending.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using static DentalData.JawMovementFileFormats.DentalMeasurement;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Interop;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for ArticulatorProcessorControl.xaml
    /// </summary>
    public partial class ArticulatorProcessorControl : IProcessorControl, DentalConfig.ISelfTest, IAcceptedOrRejected, DentalProcessors.Models.Interface.Articulator.IArticulatorProcessorControl, IDisposable
    {
        private async void cb_loadJawMotionFile_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            // An entry is added only when the parser is available; otherwise string.Join yields an
            // empty Filter.
            var filterList = new List<string>();
            if (ApplicationSettings.ZebrisFileParserPossible)
                filterList.Add(ConfigBase.Translation["JawMovementFiles"] + "|" + ApplicationSettings.ZebrisFileExtensionFilter);
            ofd.Filter = string.Join("|", filterList);
            var currentJaw = GetJaw();
            // The project directory is used only if it exists on disk; otherwise the dialog keeps
            // its default start folder.
            if (currentJaw is not null && !string.IsNullOrWhiteSpace(currentJaw.ProjectDir) && Directory.Exists(currentJaw.ProjectDir))
                ofd.InitialDirectory = currentJaw.ProjectDir;

            var owner = System.Windows.Application.Current?.MainWindow as System.Windows.Forms.IWin32Window;
            if (ofd.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK)
            {
                JawMovementData measurementData;
                // A failed load reports the exception message and returns before
                // ResetJawMotionData, so the motion data already loaded stays intact.
                try
                {
                    measurementData = JawMovementDataProvider.LoadDentalMeasurementFile(ofd.FileName);
                }
                catch (Exception ex)
                {
                    SolverenMessageBox.Show(
                        ConfigBase.Translation.StringFormat("Articulator.JawMotion.LoadFailed", ex.Message),
                        ConfigBase.Translation["Articulator.JawMotion.LoadFailed.Title"],
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }

                // The provider may return other JawMovementData types; only dental_measurement is
                // handled here.
                if (measurementData is not dental_measurement dentalMeasurement)
                {
                    SolverenMessageBox.Show(
                        ConfigBase.Translation["Articulator.JawMotion.UnsupportedFormat"],
                        ConfigBase.Translation["Articulator.JawMotion.UnsupportedFormat.Title"],
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }

                ResetJawMotionData();

                // Calling Equals on the literal means a null CoordinateSystem does not throw and
                // falls to the notification branch. upper_arch needs no extra step, and any other
                // system only shows a notice. In every case LoadArtiSettings still runs.
                if ("axis_orbital".Equals(dentalMeasurement.CoordinateSystem))
                    await LoadFacebowData(dentalMeasurement);
                else if (!"upper_arch".Equals(dentalMeasurement.CoordinateSystem))
                    DentalGUIHelper.SolverenNotification.Show("Articulator.Facebow.UnsupportedCoordinateSystem", "Articulator.Facebow.UnsupportedCoordinateSystem.Title", MessageBoxImage.Information, true);

                LoadArtiSettings(dentalMeasurement);
            }
        }

		private async void m_ArticulatorJawCorrectionWindow_OnWindowClosing(object sender, System.EventArgs e)
        {
            if (m_processor != null)
            {
                m_Timer?.Stop();

                // Accept and reject are tested independently. Accept saves plane data from the
                // parts to modify, and reject restores plane parameters on all parts of the
                // current jaw.
                if ((m_ArticulatorJawCorrectionWindow.Control as IAcceptedOrRejected).IsAccepted && _articulatorPlanesTool != null)
                _articulatorPlanesTool.SavePlanesData(m_processor.GetAllPartsToModify());
                if ((m_ArticulatorJawCorrectionWindow.Control as IAcceptedOrRejected).IsRejected && _articulatorPlanesTool != null)
                    _articulatorPlanesTool.RestorePlaneParameters(GetJaw().AllParts);

                ((CorrectJawsProcessorControl)m_ArticulatorJawCorrectionWindow.Control).ResetFreeforming();
                ((CorrectJawsProcessorControl)m_ArticulatorJawCorrectionWindow.Control).RemoveArticulationPlane();
                ((CorrectJawsProcessorControl)m_ArticulatorJawCorrectionWindow.Control).Dispose();

                m_ArticulatorJawCorrectionWindow = null;
                IsEnabled = true;
                // With no GUI-state async operation running, the handler is invoked directly with
                // IsRunning false to reset the running-state UI.
                if (AsyncAwaitHelper == null || !AsyncAwaitHelper.IsRunningGUIState)
                    AsyncHelper_OnIsRunningChanged(this, new DentalHelperLib.AsyncAwaitHelper.AsyncToggledEventArgs(){IsRunning = false});
                // This restores the false-color bar choice saved before the correction, only if
                // the panel is visible and a value was saved. The saved value is cleared just
                // below.
                if (panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible && _falseColorBarCheckedBeforeCorrectJaws.HasValue)
                    cb_anatomicDistanceFalseColorBar.IsChecked = _falseColorBarCheckedBeforeCorrectJaws.Value;
                bJawMotionModelArticulationReapply.IsEnabled = true;
                bJawMotionModelArticulationUndo.IsEnabled = false;
                _falseColorBarCheckedBeforeCorrectJaws = null;
                if (checkBoxShowArticulator.Visibility == Visibility.Visible && checkBoxShowArticulator.IsChecked is not null)
                {
                    if (checkBoxShowArticulator.IsChecked is not null && checkBoxShowArticulator.IsChecked.Value != m_processor.isShowArticulatorMeshes())
                    {
                        // Detaching the handlers lets the checkbox be synced to the processor's
                        // mesh visibility without re-triggering checkbox handling.
                        checkBoxShowArticulator.Checked -= checkBoxShowArticulator_CheckedUnchecked;
                        checkBoxShowArticulator.Unchecked -= checkBoxShowArticulator_CheckedUnchecked;

                        checkBoxShowArticulator.IsChecked = m_processor.isShowArticulatorMeshes();

                        checkBoxShowArticulator.Checked += checkBoxShowArticulator_CheckedUnchecked;
                        checkBoxShowArticulator.Unchecked += checkBoxShowArticulator_CheckedUnchecked;
                    }
                }
                // Restores the helper-planes checkbox to its stored checked state when the
                // checkbox is shown.
                if (ArticulatorShowHelperPlanesCheckbox)
                    checkBoxShowHelperPlanes.IsChecked = ArticulatorHelperPlanesCheckboxChecked;
                RaisePropertyChanged(nameof(ArticulatorShowHelperPlanesCheckbox));

                try
                {
                    // A UserBreakException clears AcceptPending so the finally block skips Accept.
                    // Other exceptions still pass through finally before propagating.
                    if (!cancelled)
                        await UpdateArticulatorFromSelection(sender);
                }
                catch (DentalBaseDotNet.UserBreakException)
                {
                    AcceptPending = false;
                }
                finally
                {
                    if (AcceptPending)
                        Accept();
                }
            }
        }
    }
}
