/*
 * Reacts to a change of the selected tab in the bar processor control by rebuilding the state that
 * tab needs. After its guard checks it clears earlier results, replays the bar mode handler and
 * then prepares whichever tab is active. On the attachments tab it refreshes the preview scene,
 * makes every bar-attached tooth part visible and replays the attachment combo box handlers. The
 * split denture branch runs only when the application settings enable that tab, and it awaits an
 * asynchronous preparation step. It finishes by setting the help keyword, enabling or disabling
 * the profile window and raising the edit interface change handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using DentalGUIHelper;
using DentalProcessors;
using DentalHelperLib;
using DentalData;

namespace DentalProcessorControls
{
    public partial class BarProcessorControl : DentalHelperLib.IProcessorControl
    {
        #region Tab Control

        private async void barTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so a nested selector such as a combo
            // box would also raise it; only the tab control's own event passes, while a null e
            // lets code call this method directly.
            if (m_processor == null || GetScene() == null ||
                !m_Initialized || BaseWasDisposed || 
                (e != null && e.OriginalSource != barTabControl))
            {
                return;
            }

            using HourGlassHolder hourGlassHolder = new HourGlassHolder();

            ClearResults();

            // Null arguments replay the bar mode handler so the current mode is applied again for
            // the new tab.
            onbarModeChanged(null, null);

            if (tabAttachments != null && tabAttachments.IsSelected)
            {
                // The flag stays set until the end of this method, so handlers replayed below can
                // tell they run during tab initialization.
                isAttachmentInitializing = true;
                if (previewScene != null && previewScene.IsInitialized)
                {
                    previewSceneResetViewDirection();
                    previewSceneRefreshDockMarker();
                    // Zoom only when the current library attachment is shown in the preview scene,
                    // not in some other viewer.
                    if (CurrentLibraryAttachment != null && CurrentLibraryAttachment.Viewer == previewScene)
                    {
                        CurrentLibraryAttachment.ZoomToObject();
                    }
                }

                //Validate all bar Ancherpins and make them all visible
                foreach (BarEditInterface current in BarEditInterfaces)
                {
                    current.ClearOldLegacyAttachments();
                    foreach (var t in current.Teeth)
                    {
                        // Parts hidden earlier are shown again so every bar-attached part can be
                        // seen on the attachments tab.
                        foreach (ToothPart tp in t.GetAllPartsByType(ToothPartTypeCollection.BarAttachedParts))
                        {
                            if (!tp.Visible)
                                tp.Visible = true;
                        }
                    }
                }

                attachmentTypeMode_CheckedChanged(null, null);

                // An empty list is filled from the library; otherwise the selection handlers are
                // replayed for each combo box that has a selected item.
                if (attachmentComboBox1.Items == null || attachmentComboBox1.Items.Count == 0)
                {
                    attachmentPopulateLibComboBox();
                }
                else
                {
                    if (attachmentComboBox1.SelectedItem != null)
                    {
                        attachmentComboBox1_SelectionChanged(null, null);
                    }
                    if (attachmentComboBox2.SelectedItem != null)
                    {
                        attachmentComboBox2_SelectionChanged(null, null);
                    }
                }
            }
            else
            {
                // Leaving the attachments tab always turns off the attachment profile.
                IsAttachmentProfileActive = false;
            }

            if (DentalData.Config.ApplicationSettings.BarDesignShowSplitDentureTab)
            {
                // The split denture work runs when its tab is selected, or when split denture
                // models exist and no earlier dispatcher operation for them is still pending.
                if(this.tabSplitDenture.IsSelected || 
                   (_BarSplitDentureDesignModels?.Count > 0 && 
                    (_BarSplitDentureShowSplinesAndActivateTabIfRequiredOperation == null || 
                     _BarSplitDentureShowSplinesAndActivateTabIfRequiredOperation.Status != System.Windows.Threading.DispatcherOperationStatus.Pending)))
                {
                    // Removing the handler before adding it again keeps a single subscription,
                    // however often the tab changes.
                    GetScene().MouseDoubleClick -= Scene_MouseDoubleClick;
                    GetScene().MouseDoubleClick += Scene_MouseDoubleClick;

                    // The add and modify curve toggles are reset only when the user switches into
                    // the split denture tab, not when this method is called directly.
                    if (e != null && e.OriginalSource == barTabControl && tabSplitDenture.IsSelected)
                    {
                        barControlSplitDentureAddSplitCurve.IsChecked = false;
                        barControlSplitDentureModifySplitCurve.IsChecked = false;
                    }

                    await BarSplitDentureTabActivatedPrepareAsync();

                    // One-shot flag: it is cleared before the reset runs so the profile curve is
                    // reset only once.
                    if (_BarSplitDenture_BBarProfileCurveResetToDefaultShape)
                    {
                        _BarSplitDenture_BBarProfileCurveResetToDefaultShape = false;
                        BBarProfileCurveResetToDefaultShape_Click(null, null);
                    }

                    BarSplitDentureTabUpdateButtonStates(true, true, false);
                }
            }

            // For example, the split denture tab gives
            // "DentalProcessorControls.BarProcessorControlSplitBar.OnlineHelp", and any other tab
            // gives "DentalProcessorControls.BarProcessorControl.OnlineHelp".
            OnlineHelpButton.Keyword = tabSplitDenture.IsSelected ? this.GetType().FullName + "SplitBar.OnlineHelp" : this.GetType().FullName + ".OnlineHelp";

            if (_BarProcessorProfileWindowControl != null)
            {
                // The profile window is disabled only while the attachments tab is selected and
                // the attachment profile is inactive.
                _BarProcessorProfileWindowControl.IsEnabled = tabAttachments == null ||
                    !tabAttachments.IsSelected ||
                    (tabAttachments.IsSelected && IsAttachmentProfileActive);
            }

            bpi_OnEditInterfaceControlChanged(null);

            isAttachmentInitializing = false;
        } 

        #endregion


    }
}
