/*
 * Handles the bar-design controls of the bar processor. Tab and checkbox events pick an edit-mode
 * flag that is pushed to every BarEditInterface. Buttons and sliders reset, flatten or reshape the
 * bar curves, and the profile toggles apply the current bar profile to the current edit interface
 * or to all of them. Most edits are wrapped in Backup_BarEditInterfaces calls, which store undo
 * data before and after the change, and then force a scene redraw. Internal profile assignments
 * are wrapped in IgnoreNextProfileUpdateEventHolder so that the profile-changed and toggle
 * handlers return early. IsAttachmentProfileActive switches the profile window between bar and
 * attachment profile types and remembers the last profile used in each mode.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalConfigControl;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using EnumerableExtensions;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Resources;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using static System.ComponentModel.TypeDescriptor;

namespace DentalProcessorControls
{
    using DentalData;
    using Visibility = System.Windows.Visibility;

    public partial class BarProcessorControl : IProcessorControl
    {
        /// <summary>
        /// Stores undo data for the given edit interfaces, or for all BarEditInterfaces when null
        /// is passed. An empty set returns without storing anything. The sequence is turned into a
        /// ToothPart list for the shared backup-and-synchronize call.
        /// </summary>
        private void Backup_BarEditInterfaces(IEnumerable<BarEditInterface> bpisOrNulLForAll = null)
        {
            if (bpisOrNulLForAll == null)
                bpisOrNulLForAll = BarEditInterfaces;
            if (bpisOrNulLForAll.IsNullOrEmpty())
                return;
            ToothPart.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(bpisOrNulLForAll.ToList<ToothPart>());
        }

        /// <summary>
        /// Reads and writes pass straight through to _BarProfileControl. Without that control the
        /// getter returns null and the setter does nothing, whether the value is null or not.
        /// </summary>
        BarProfile CurrentBarProfile
        {
            get
            {
                if (_BarProfileControl != null)
                    return _BarProfileControl.CurrentBarProfile;
                return null;
            }
            set
            {
                if (value == null)
                {
                    if (_BarProfileControl != null)
                        _BarProfileControl.CurrentBarProfile = null;
                    return;
                }

                if (_BarProfileControl != null)
                    _BarProfileControl.CurrentBarProfile = value;
            }
        }

        /// <summary>
        /// True only when the profile control and the profile window control both exist and the
        /// window is in non-bar profile mode. The setter switches modes, keeping one remembered
        /// profile per mode in tab_lastBarProfileMain and tab_lastBarProfileAttachment.
        /// </summary>
        public bool IsAttachmentProfileActive
        {
            get
            {
                return _BarProfileControl != null
                       && _BarProcessorProfileWindowControl != null
                       && _BarProcessorProfileWindowControl.IsNonBarProfileMode;
            }
            set
            {
                // Without this early return, the title, activation, enablement and type refresh in
                // the try block below would run again for a value that is already in effect.
                if (value == IsAttachmentProfileActive)
                    return; // Do nothing

                if (value)
                {
                    if (_BarProfileControl != null
                        && _BarProcessorProfileWindowControl != null
                        && !_BarProcessorProfileWindowControl.IsNonBarProfileMode)
                    {
                        // The bar profile in use is saved so that leaving attachment mode can
                        // restore it. The type switch and the restore are wrapped in the ignore
                        // holder, so the profile-change handlers skip these internal assignments.
                        if (_BarProfileControl.CurrentBarProfile != null)
                            tab_lastBarProfileMain = _BarProfileControl.CurrentBarProfile;
                        using (IgnoreNextProfileUpdateEventHolder())
                        {
                            _BarProcessorProfileWindowControl.ProfileWindowControlType = CurrentLibraryAttachmentBarProfileType;
                        }

                        // Restores only when an attachment profile was saved by an earlier switch;
                        // on the first switch no profile is assigned here.
                        if (tab_lastBarProfileAttachment != null)
                            using (IgnoreNextProfileUpdateEventHolder())
                            {
                                _BarProfileControl.CurrentBarProfile = tab_lastBarProfileAttachment;
                            }
                    }
                }
                else
                {
                    if (_BarProfileControl != null
                        && _BarProcessorProfileWindowControl != null
                        && _BarProcessorProfileWindowControl.IsNonBarProfileMode)
                    {
                        // This mirrors the branch above: save the attachment profile, switch the
                        // window back to plain bar profiles, and restore the last saved bar
                        // profile if there is one.
                        if (_BarProfileControl.CurrentBarProfile != null)
                            tab_lastBarProfileAttachment = _BarProfileControl.CurrentBarProfile;
                        using (IgnoreNextProfileUpdateEventHolder())
                        {
                            _BarProcessorProfileWindowControl.ProfileWindowControlType = BarProfileType.BarProfile;
                        }

                        if (tab_lastBarProfileMain != null)
                            using (IgnoreNextProfileUpdateEventHolder())
                            {
                                _BarProfileControl.CurrentBarProfile = tab_lastBarProfileMain;
                            }
                    }
                }

                // Title and enablement read IsAttachmentProfileActive again rather than value,
                // because the mode is unchanged when one of the controls is missing.
                try
                {
                    if (_BarProcessorProfileWindow != null)
                    {
                        _BarProcessorProfileWindow.Title =
                            !IsAttachmentProfileActive ? ConfigBase.Translation["BarProfileWindow"] : ConfigBase.Translation["AttachmentProfileDesigner"];
                        _BarProcessorProfileWindow.Activate();
                    }

                    if (_BarProcessorProfileWindowControl != null)
                    {
                        // The window is disabled only when the attachments tab is selected while
                        // attachment profiles are inactive. Example: attachments tab selected and
                        // bar mode active gives false; any other tab gives true.
                        _BarProcessorProfileWindowControl.IsEnabled = tabAttachments == null || !tabAttachments.IsSelected ||
                                                                      (tabAttachments.IsSelected && IsAttachmentProfileActive);

                        // Re-asserts the profile window type that matches the mode actually
                        // reached.
                        if (IsAttachmentProfileActive && _BarProcessorProfileWindowControl.IsNonBarProfileMode)
                            _BarProcessorProfileWindowControl.ProfileWindowControlType = CurrentLibraryAttachmentBarProfileType;
                        else
                            _BarProcessorProfileWindowControl.ProfileWindowControlType = BarProfileType.BarProfile;
                    }
                }
                catch (Exception ex)
                {
                    // ignored
                }
            }
        }


        /// <summary>
        /// Updates the edit modes first, then debounces the edit-point preparation. Each tab change
        /// cancels the pending wait, stores undo data and waits 200 ms, so only the last change
        /// inside that window reaches ForcePrepareEditPoints. Example: two switches 100 ms apart
        /// cancel the first wait, and edit points are prepared once, about 200 ms after the second
        /// switch.
        /// </summary>
        private async void BarTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            onbarModeChanged(sender, e);

            if (m_Initialized)
            {
                if (m_controlFinishedEditingCancellationTokenSource != null)
                    m_controlFinishedEditingCancellationTokenSource.Cancel();
                m_controlFinishedEditingCancellationTokenSource = null;

                ToothPart.Backup_StoreData_And_Synchronize_With_New_Backup_For_All_If_Required(BarEditInterfaces);
                m_controlFinishedEditingCancellationTokenSource = new CancellationTokenSource();
                var cancellationToken = m_controlFinishedEditingCancellationTokenSource.Token;

                try
                {
                    await Task.Delay(200, cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    return;
                }

                if (cancellationToken.IsCancellationRequested)
                    return;



                if (cancellationToken.IsCancellationRequested)
                    return;

                BarProcessor.ForcePrepareEditPoints();

                // Clearing the field after a completed run leaves nothing for the next change to
                // cancel.
                m_controlFinishedEditingCancellationTokenSource = null;
            }



        }

        /// <summary>
        /// Maps the selected tab and edit checkboxes to a design-mode flag and writes it to every
        /// edit interface; a flag of 0 disables editing. It does nothing until the processor,
        /// initialization, tabs and scene all exist.
        /// </summary>
        private void onbarModeChanged(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;
            if (!m_Initialized)
                return;
            if (tabMain == null)
                return;
            if (GetScene() == null)
                return;

            BarSplitDenturesResetBarPartVisibilityIfItWasSet(false);

            int whatFlag = 0;
            // On the main or pillar tab, the first checked option wins, in the order Both, Bar,
            // Pillars, Safety borders; a disabled mode grid or no checked option leaves 0. Both
            // counts as checked when its state is indeterminate. The profile-sides checkbox is
            // enabled only for Both and Bar, where its state picks between two flag values.
            if (tabMain.IsSelected || tabPillars.IsSelected)
            {
                if (!gridBarModes.IsEnabled)
                {
                    whatFlag = 0;
                }
                else if (checkBoxMainEditBoth.IsChecked.GetValueOrDefault(true))
                {
                    checkBoxProfileSides.IsEnabled = true;
                    if (checkBoxProfileSides.IsChecked.GetValueOrDefault(false))
                        whatFlag = 4635;
                    else
                        whatFlag = 515;
                }
                else if (checkBoxMainEditBar.IsChecked.GetValueOrDefault(false))
                {
                    checkBoxProfileSides.IsEnabled = true;
                    if (checkBoxProfileSides.IsChecked.GetValueOrDefault(false))
                        whatFlag = 4123;
                    else
                        whatFlag = 3;
                }
                else if (checkBoxMainEditPillars.IsChecked.GetValueOrDefault(false))
                {
                    checkBoxProfileSides.IsEnabled = false;
                    whatFlag = 513;
                }
                else if (checkBoxEditSafetyBorders.IsChecked.GetValueOrDefault(false))
                {
                    checkBoxProfileSides.IsEnabled = false;
                    whatFlag = 1025;
                }
            }
            else if (tabAttachments.IsSelected)
                whatFlag = 33;

            foreach (var bpi in BarEditInterfaces)
            {
                // Interfaces that were not being edited, or had DesignMode 0, get their bar
                // connector shown again, and their safety part too when crown border safety is in
                // use. Interfaces that were being edited drop their attachment insert
                // visualization unless the attachments tab is now selected.
                if (!bpi.IsEditEnabled || bpi.DesignMode == 0)
                {
                    foreach (Tooth tooth in bpi.Teeth)
                    {
                        ToothPart bbp = tooth[ToothPartType.BarConnector];
                        if (bbp != null)
                            bbp.Visible = true;

                        ToothPart sbbp = tooth[ToothPartType.BarConnectorSafety];
                        if (sbbp != null)
                            if (bpi.UseCrownBorderSafety) sbbp.Visible = true;
                    }
                }
                else
                {
                    if (!tabAttachments.IsSelected)
                        bpi.DestroyCurrentAttachmentInsertVisualization();
                }

                // With flag 0 each interface is switched out of editing and keeps its previous
                // DesignMode.
                if (whatFlag == 0)
                {
                    bpi.IsEditEnabled = false;
                    continue;
                }

                // ClearResults runs once for each interface being enabled, not once for the whole
                // loop.
                ClearResults();
                bpi.IsEditEnabled = true;
                bpi.DesignMode = whatFlag;
            }

            GetScene().EnforceDrawNow();
        }

        /// <summary>
        /// Both toggles are read through _BarProcessorProfileWindowControl without a null check, so
        /// reading them requires that control to exist.
        /// </summary>
        private ToggleButton buttonProfileApplyToLast => _BarProcessorProfileWindowControl.buttonProfileApplyToLast;
        private ToggleButton buttonProfileApplyToAll => _BarProcessorProfileWindowControl.buttonProfileApplyToAll;

        /// <summary>
        /// Applies CurrentBarProfile to the current edit interface, or to all interfaces when none
        /// is current. When there is no current interface, whereFlag is forced to int.MaxValue. The
        /// method is skipped while profile updates are ignored, but only when the counter object
        /// exists.
        /// </summary>
        private void ApplyBarProfile(BarProfile bp, int whereFlag)
        {
            if (BarProcessor == null)
                return;

            if (_ignoreNextProfileUpdateEvent != null && IgnoreNextProfileUpdateEvent)
                return;

            if (BarProcessor.BarEditInterfaceCurrentOrNull == null)
                whereFlag = int.MaxValue;

            using (new HourGlassHolder())
            {
                ClearResults();

                // store undo-data
                Backup_BarEditInterfaces(BarProcessor.BarEditInterfaceCurrentOrAll);

                foreach (BarEditInterface bpi in BarProcessor.BarEditInterfaceCurrentOrAll)
                {
                    bpi.ApplyBarProfile(CurrentBarProfile, whereFlag, false);
                    bpi.Scene.EnforceDrawNow();
                }

                // store undo-data
                Backup_BarEditInterfaces(BarProcessor.BarEditInterfaceCurrentOrAll);
            }
        }

        /// <summary>
        /// Apply-to-all passes int.MaxValue as whereFlag, and apply-to-last passes -1.
        /// </summary>
        private void buttonProfileApplyToAll_Click(object sender, RoutedEventArgs e)
        {
            ApplyBarProfile(CurrentBarProfile, int.MaxValue);
        }

        private void buttonProfileApplyToLast_Click(object sender, RoutedEventArgs e)
        {
            ApplyBarProfile(CurrentBarProfile, -1);
        }


        /// <summary>
        /// In non-bar mode, regenerates the preview attachment from the current profile; sender, bp
        /// and param are not read, so callers pass nulls. Bolt and retention modes build a bolt;
        /// the other modes build an attachment using the control's STL extension distance.
        /// Generation errors are reported and the current attachment stays as it was.
        /// </summary>
        private void attachmentbarProfileConfigControl_OnBarProfileParameterChanged(object sender, BarProfileConfigurable bp, BarProfileConfigurable.BarProfileParameter param)
        {
            if (GetScene() == null)
            {
                // Error
                return;
            }

            if (_BarProcessorProfileWindowControl == null)
                return;
            if (!_BarProcessorProfileWindowControl.IsNonBarProfileMode)
                return;
            if (_BarProfileControl == null)
                return;
            if (_BarProfileControl.CurrentBarProfile == null)
                return;

            using (new HourGlassHolder())
            {
                InitializeSceneControl();
                try
                {
                    ToothPart newAttachment = null;

                    if (attachmentModeBolt.IsSelected || attachmentModeRetention.IsSelected)
                        newAttachment = BarEditInterface.GenerateBolt(previewScene, _BarProfileControl.CurrentBarProfile);
                    else
                        newAttachment = BarEditInterface.GenerateAttachment(previewScene, _BarProfileControl.CurrentBarProfile, _BarProfileControl.SaveToSTLExtensionDistance);
                    // A null result from the generator also leaves the previous
                    // CurrentLibraryAttachment in place.
                    if (newAttachment != null)
                    {
                        // set information
                        newAttachment.SetMeshData_String("BarAttachmentLibrary", "AttachmentProfileDesigner");
                        // The library-file entry is the profile name under
                        // AttachmentProfileDesigner, followed by the metadata initialization for
                        // the loaded library attachment.
                        newAttachment.SetMeshData_String("BarAttachmentLibraryFile", "AttachmentProfileDesigner\\" + _BarProfileControl.CurrentBarProfile.Name);
                        LoadAttachmentProcessor.AttachmentInitCurrentLoadedLibraryAttachmentMetaData(newAttachment, m_processor);
                        CurrentLibraryAttachment = newAttachment;
                    }
                }
                catch (Exception ex)
                {
                    ErrorReporting.HandleException(new Exception("BarAttachmentGenerationError", ex));
                }
            }
        }

        private void attachmentModeRider_Click(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// Reacts to an edit-interface change. It leaves preview mode and returns to editing Both,
        /// marks bar interfaces dirty, and recomputes the three-state snap-to-gingiva checkbox.
        /// </summary>
        private void bpi_OnEditInterfaceControlChanged(ToothPart editInterface)
        {
            if (tabMain == null)
                return;
            if (m_processor == null)
                return;

            if (checkBoxPreview != null)
                if (checkBoxPreview.IsChecked.GetValueOrDefault(false))
                {
                    checkBoxPreview.IsChecked = false;
                    ClearResults();
                    checkBoxMainEditBoth.IsChecked = true;
                }

            if (editInterface is BarEditInterface)
                dict_remember_mark_as_dirty[editInterface as BarEditInterface] = true;

            if (checkboxSnapToGingiva != null)
            {
                // Check state of editinterface checkBox
                bool? newState = null;
                // The checkbox becomes true or false only when every interface reports the same
                // defined flag. One null or one differing value makes it indeterminate. Example:
                // true, true, false gives null; with no interfaces it also stays null.
                foreach (var ei in BarEditInterfaces)
                {
                    bool? state = ei.GetSnapToGingivaFlag();
                    if (!state.HasValue)
                    {
                        newState = null;
                        break;
                    }

                    if (!newState.HasValue)
                        newState = state;
                    else if (newState.Value != state.GetValueOrDefault())
                    {
                        newState = null;
                        break;
                    }
                }

                checkboxSnapToGingiva.IsChecked = newState;
            }
        }

        /// <summary>
        /// Resets all control points of each interface to its initial shape. The split-denture
        /// shape flags replace the default only when that setting has a value, the split-denture
        /// tab is enabled in the settings and visible, waxup bottom is allowed, and a split-denture
        /// design could be possible for that interface's teeth. The test runs per interface, so
        /// interfaces can get different shapes.
        /// </summary>
        private void BBarProfileCurveResetToDefaultShape_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            using (new HourGlassHolder())
            {
                Backup_BarEditInterfaces();
                foreach (BarEditInterface bpi in BarEditInterfaces)
                {
                    int? initialShape = Config.ApplicationSettings.BarDesignInitialShapeFlags;
                    if (Config.ApplicationSettings.BarDesignInitialShapeFlagsSplitDenture.HasValue &&
                        Config.ApplicationSettings.BarDesignShowSplitDentureTab &&
                        Config.ApplicationSettings.WaxupBottomAllowOnBarDesign &&
                        tabSplitDenture.Visibility == Visibility.Visible &&
                        BarSplitDentureDesignService.DesignCouldBePossible(bpi.Teeth))
                        initialShape = Config.ApplicationSettings.BarDesignInitialShapeFlagsSplitDenture.Value;

                    // Uses -1 and int.MaxValue, the same what and where values that
                    // buttonReset_Click passes, plus the chosen shape flags.
                    bpi.ResetControlPointPositions(-1, int.MaxValue, true, initialShape);
                    bpi.Scene.EnforceDrawNow();
                }

                Backup_BarEditInterfaces();
                ClearResults();
            }


        }

        /// <summary>
        /// Flattens the bar top of every interface. The plane-visualization checkbox state is
        /// passed as the first argument of MakeBarTopShapeFlat.
        /// </summary>
        private void BBarProfileCurveActionMakeFlat_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            using (new HourGlassHolder())
            {
                var plane = checkVisualizePlane.IsChecked.GetValueOrDefault(false);
                Backup_BarEditInterfaces();
                foreach (BarEditInterface bpi in BarEditInterfaces)
                {
                    bpi.MakeBarTopShapeFlat(plane, true, true);
                    bpi.Scene.EnforceDrawNow();
                }
                Backup_BarEditInterfaces();
                ClearResults();
            }


        }

        /// <summary>
        /// Shared by the reset buttons. It passes whatFlag and whereFlag to the current interface,
        /// or to all interfaces when none is current. The undo backups always cover all
        /// BarEditInterfaces.
        /// </summary>
        public void ResetControlPointPositions(int whatFlag, int whereFlag)
        {
            if (BarProcessor == null)
                return;

            using (new HourGlassHolder())
            {
                Backup_BarEditInterfaces();

                foreach (BarEditInterface bpi in BarProcessor.BarEditInterfaceCurrentOrAll)
                {
                    bpi.ResetControlPointPositions(whatFlag, whereFlag);
                    bpi.Scene.EnforceDrawNow();
                }
                Backup_BarEditInterfaces();
                ClearResults();

            }
        }

        private void checkBoxProfileSides_CheckedChanged(object sender, RoutedEventArgs e)
        {
            onbarModeChanged(sender, e);
        }


        /// <summary>
        /// The three reset buttons pass whatFlag -1, 1 and 2, each with whereFlag int.MaxValue.
        /// </summary>
        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            ResetControlPointPositions(-1, int.MaxValue);
        }

        private void buttonResetHeight_Click(object sender, RoutedEventArgs e)
        {
            ResetControlPointPositions(1, int.MaxValue);
        }

        private void buttonResetMDBL_Click(object sender, RoutedEventArgs e)
        {
            ResetControlPointPositions(2, int.MaxValue);
        }

        private void checkBPillars_CheckedChanged(object sender, RoutedEventArgs e)
        {
            onbarModeChanged(sender, e);
        }

        /// <summary>
        /// Turns crown border safety on or off for every edit interface and shows or hides each
        /// applicable tooth's safety part to match. When safety is turned off while safety-border
        /// editing was checked, the bar edit option is checked instead, so the mode does not rest
        /// on the now-disabled option.
        /// </summary>
        private void checkBoxUseSafetyBorders_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            if (GetScene() == null)
                return;

            if (tabPillars == null)
                return;

            if (IgnoreUIEvents)
                return;

            using (new HourGlassHolder())
            {
                Backup_BarEditInterfaces();
                bool showSafetyBorders = checkBoxUseSafetyBorders.IsChecked.GetValueOrDefault(false);

                foreach (BarEditInterface bpi in BarEditInterfaces)
                {
                    if (bpi.UseCrownBorderSafety != showSafetyBorders)
                        bpi.UseCrownBorderSafety = showSafetyBorders;
                }

                foreach (Tooth tooth in m_processor.ApplicableTeeth)
                {
                    ToothPart sbbp = tooth[ToothPartType.BarConnectorSafety];
                    if (sbbp != null)
                        sbbp.Visible = showSafetyBorders;
                }

                GetScene().EnforceDrawNow();
                checkBoxEditSafetyBorders.IsEnabled = showSafetyBorders;
                if (!showSafetyBorders)
                {
                    if (checkBoxEditSafetyBorders.IsChecked.GetValueOrDefault(false))
                        checkBoxMainEditBar.IsChecked = true;
                }

                Backup_BarEditInterfaces();
            }
        }

        /// <summary>
        /// Resets every pillar to its standard shape, storing each pillar's backup just before its
        /// reset. It then re-applies the occlusal plane axis and refreshes the GUI of every bar
        /// interface.
        /// </summary>
        private void buttonResetPillars_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            if (GetScene() == null)
                return;

            foreach (Tooth tooth in m_processor.ApplicableTeeth)
            {
                BarPillarEditInterface lpi = tooth[ToothPartType.BarConnector] as BarPillarEditInterface;
                if (lpi != null)
                {
                    lpi.Backup_StoreData(true);
                    lpi.ResetShapeToStandard();
                }
            }

            foreach (BarEditInterface bpi in BarEditInterfaces)
            {
                bpi.ApplyAxisOcclusalPlane();
                bpi.UpdateGUI();
            }

            GetScene().EnforceDrawNow();
        }

        /// <summary>
        /// Runs once, because the handler unsubscribes itself. It creates and shows the floating
        /// profile tool window, owned by the parent window and without a close button.
        /// Window.GetWindow returns null when the control is not hosted in a window; then no tool
        /// window is made.
        /// </summary>
        private void IProcessorControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender is FrameworkElement)
                (sender as FrameworkElement).Loaded -= IProcessorControl_Loaded;

            Window parent = Window.GetWindow(this);
            if (parent != null)
            {
                _BarProcessorProfileWindow = new DentalToolWindow(parent, GetScene(), _BarProcessorProfileWindowControl,
                    DentalConfig.ConfigBase.Translation["BarProfileWindow"], "BarProfileWindow", true)
                {
                    SizeToContent = SizeToContent.WidthAndHeight,
                    Width = 260,
                    ShowCloseButton = false
                };

                DentalConfig.VisualTreeConfigurator.Walk(_BarProcessorProfileWindow);
                _BarProcessorProfileWindow.Show();
            }

            checkBoxAttachmentRotationAxis.IsSelected = true;

        }

        /// <summary>
        /// Closing is cancelled while a processor and the profile window control exist, so the tool
        /// window stays open; without a processor the close goes ahead.
        /// </summary>
        private void _BarProcessorProfileWindow_Closing(object sender, CancelEventArgs e)
        {
            if (m_processor == null)
                return;

            if (_BarProcessorProfileWindowControl != null)
                e.Cancel = true;
        }

        /// <summary>
        /// An indeterminate checkbox counts as checked here, and the state is passed on as 1 or 0.
        /// </summary>
        private void checkVisualizePlane_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            if (GetScene() == null)
                return;

            foreach (BarEditInterface bpi in BarEditInterfaces)
                bpi.VisualizeOcclusalPlane = checkVisualizePlane.IsChecked.GetValueOrDefault(true) ? 1 : 0;

            GetScene().EnforceDrawNow();
        }

        private void checkVisualizeForces_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            if (GetScene() == null)
                return;

            // Same rule as for the plane: indeterminate counts as checked, and the state is
            // written as 1 or 0.
            foreach (BarEditInterface bpi in BarEditInterfaces)
                bpi.VisualizeForces = checkVisualizeForces.IsChecked.GetValueOrDefault(true) ? 1 : 0;

            GetScene().EnforceDrawNow();
        }


        /// <summary>
        /// In attachment profile mode, re-syncs the window type and regenerates the preview
        /// attachment with null arguments, which that handler does not read. After that, the
        /// library attachment and its combo box are refreshed.
        /// </summary>
        void attachmentTypeMode_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            if (IsAttachmentProfileActive)
            {
                _BarProcessorProfileWindowControl.ProfileWindowControlType = CurrentLibraryAttachmentBarProfileType;
                attachmentbarProfileConfigControl_OnBarProfileParameterChanged(null, null, null);
            }

            UpdateCurrentLibraryAttachment();
            attachmentPopulateLibComboBox();


        }

        /// <summary>
        /// An indeterminate checkbox changes nothing. Otherwise the level-to-gingiva button is
        /// enabled only while snapping is off, and each interface whose flag differs is updated. An
        /// interface with no defined flag counts as differing and is set.
        /// </summary>
        private void checkboxSnapToGingiva_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            if (GetScene() == null)
                return;

            if (checkboxSnapToGingiva.IsChecked == null)
                return;

            bool flag = checkboxSnapToGingiva.IsChecked.GetValueOrDefault(false);

            buttonLevelToGingiva.IsEnabled = !flag;

            foreach (BarEditInterface bpi in BarEditInterfaces)
                if (bpi.GetSnapToGingivaFlag().GetValueOrDefault(!flag) != flag)
                    bpi.SetSnapToGingivaFlag(flag);

            GetScene().EnforceDrawNow();


        }

        /// <summary>
        /// Sets IgnoreGingiva on every interface to the inverse of the checkbox. The update-gingiva
        /// button starts disabled and is ORed on when any interface still uses gingiva. The slider
        /// and update handlers are then called directly with null sender and arguments.
        /// </summary>
        private void distanceToGingivaCheckBox_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            if (GetScene() == null)
                return;

            if (IgnoreUIEvents)
                return;

            using (new HourGlassHolder())
            {
                Backup_BarEditInterfaces();

                attachmentButtonUpdateGingiva.IsEnabled = false;
                foreach (BarEditInterface bpi in BarEditInterfaces)
                {
                    bpi.IgnoreGingiva = !distanceToGingivaCheckBox.IsChecked.GetValueOrDefault(false);
                    attachmentButtonUpdateGingiva.IsEnabled |= !bpi.IgnoreGingiva;
                }

                checkboxSnapToGingiva.IsEnabled = distanceToGingivaCheckBox.IsChecked.GetValueOrDefault(false);

                distToGingivaSliderChanged(null, null);
                attachmentButtonUpdateGingiva_Click(null, null);

                GetScene().EnforceDrawNow();
                Backup_BarEditInterfaces();
            }
        }

        private void buttonBarEdgy_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            if (GetScene() == null)
                return;

            // True is written here and false by the round button, each over the range 0 to
            // int.MaxValue on every interface.
            foreach (BarEditInterface bpi in BarEditInterfaces)
                bpi.SetStraightShapeFlag(true,
                    0, int.MaxValue);
            GetScene().EnforceDrawNow();
        }

        private void buttonBarRound_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            if (GetScene() == null)
                return;

            foreach (BarEditInterface bpi in BarEditInterfaces)
                bpi.SetStraightShapeFlag(false,
                    0, int.MaxValue);
            GetScene().EnforceDrawNow();
        }

        /// <summary>
        /// Writes the side slider value as TopBarSlopeAngle to every tooth of every interface, then
        /// copies it onto that tooth's pillar object after storing the pillar's own backup. Changes
        /// are ignored until the control is initialized.
        /// </summary>
        private void angleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e)
        {
            if (m_processor == null)
                return;

            if (GetScene() == null)
                return;

            if (!m_Initialized)
                return;

            using (new HourGlassHolder())
            {
                Backup_BarEditInterfaces();

                foreach (BarEditInterface bpi in BarEditInterfaces)
                    foreach (Tooth tooth in bpi.Teeth)
                    {
                        tooth.SetConstructionParam(ConstructionParam.TopBarSlopeAngle, sliderSideAngle.Value);
                        BarPillarEditInterface lpi = tooth[ToothPartType.BarConnector] as BarPillarEditInterface;
                        if (lpi != null)
                        {
                            lpi.Backup_StoreData(true);
                            lpi.WriteAbutmentTopConstructionParamsFromToothToAbutmentObject(false, ConstructionParam.TopBarSlopeAngle);
                        }
                    }

                Backup_BarEditInterfaces();
                GetScene().EnforceDrawNow();
            }



        }

        /// <summary>
        /// Returns the disposable from Increment on the counter, or null when there is no counter;
        /// a using block accepts null. The handlers test IgnoreNextProfileUpdateEvent, which is
        /// true while Counter is above zero.
        /// </summary>
        public IDisposable IgnoreNextProfileUpdateEventHolder()
        {
            return _ignoreNextProfileUpdateEvent?.Increment();
        }

        /// <summary>
        /// Without a counter object this reports true, so handlers that test only this property
        /// stay inactive. ApplyBarProfile additionally requires the counter to exist before it
        /// skips.
        /// </summary>
        public bool IgnoreNextProfileUpdateEvent
        {
            get
            {
                if (_ignoreNextProfileUpdateEvent == null)
                    return true;
                return _ignoreNextProfileUpdateEvent.Counter > 0;
            }
        }


        /// <summary>
        /// Keeps the two apply toggles exclusive. Apply-to-last is unchecked inside the ignore
        /// holder, so its unchecked handler returns early instead of re-checking it. The profile is
        /// then applied to all interfaces unless updates are being ignored.
        /// </summary>
        public void buttonProfileApplyToAll_Checked(
            object sender, RoutedEventArgs e)
        {
            if (buttonProfileApplyToLast == null)
                return;

            if (!m_Initialized)
                return;
            if (m_processor == null)
                return;

            if (buttonProfileApplyToLast.IsChecked.GetValueOrDefault(false))
                using (IgnoreNextProfileUpdateEventHolder())
                {
                    buttonProfileApplyToLast.IsChecked = false;
                }

            if (IgnoreNextProfileUpdateEvent)
                return;

            buttonProfileApplyToAll_Click(sender, e);
        }

        /// <summary>
        /// Mirror of Apply-to-all: unchecks the other toggle inside the holder, then applies to the
        /// last interface.
        /// </summary>
        public void buttonProfileApplyToLast_Checked(
            object sender, RoutedEventArgs e)
        {
            if (buttonProfileApplyToAll == null)
                return;

            if (!m_Initialized)
                return;
            if (m_processor == null)
                return;

            if (buttonProfileApplyToAll.IsChecked.GetValueOrDefault(false))
                using (IgnoreNextProfileUpdateEventHolder())
                {
                    buttonProfileApplyToAll.IsChecked = false;
                }

            if (IgnoreNextProfileUpdateEvent)
                return;

            buttonProfileApplyToLast_Click(sender, e);
        }

        /// <summary>
        /// In non-bar mode, parameter edits go to the attachment handler. In bar mode the profile
        /// is re-applied through whichever apply toggle is checked, so with neither toggle checked
        /// the change is not applied to the bar.
        /// </summary>
        private void barProfileConfigControl_OnBarProfileParameterChanged(object sender
            , BarProfileConfigurable bp, BarProfileConfigurable.BarProfileParameter param)
        {
            if (IgnoreUIEvents)
                return;

            if (IgnoreNextProfileUpdateEvent)
                return;

            if (!m_Initialized)
                return;
            if (m_processor == null)
                return;

            if (_BarProcessorProfileWindowControl == null)
                return;

            if (_BarProcessorProfileWindowControl.IsNonBarProfileMode)
            {
                attachmentbarProfileConfigControl_OnBarProfileParameterChanged(sender, bp, param);
                return;
            }

            if (buttonProfileApplyToAll.IsChecked.GetValueOrDefault(false))
                buttonProfileApplyToAll_Click(null, null);
            if (buttonProfileApplyToLast.IsChecked.GetValueOrDefault(false))
                buttonProfileApplyToLast_Click(null, null);
        }


        /// <summary>
        /// Keeps one apply toggle checked: unchecking Apply-to-last re-checks it unless
        /// Apply-to-all is checked. Setting IsChecked raises the button's Checked event again.
        /// </summary>
        public void buttonProfileApplyToLast_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IgnoreNextProfileUpdateEvent)
                return;

            if (!m_Initialized)
                return;
            if (m_processor == null)
                return;

            if (buttonProfileApplyToAll == null)
                return;

            if (buttonProfileApplyToAll.IsChecked.GetValueOrDefault(false))
                return;

            buttonProfileApplyToLast.IsChecked = true;
        }


    }
}
