/*
 * Event handlers of a WPF control that lets the user shift, scale and reposition dental mesh parts
 * and drive a jaw-relation correction. Slider buttons read a distance from a value slider and
 * apply it as a translation or a scale. Before each change the part is recorded for undo and its
 * mesh-changed handler is detached. Other handlers switch between moving all parts of a jaw freely
 * and keeping tooth placement fixed, toggle a gingiva deformer, and rebuild option visibility when
 * the edited jaw changes. A face-placement tool opens in a separate window while an overlay blocks
 * this control; its Closed handler restores the saved freeform settings and unblocks the control.
 */
using DentalConfig;
using DentalGUIHelper;
using DentalHelperLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalData;
using DentalProcessors;
using System.Collections.Specialized;
using EnumerableExtensions;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Linq.Expressions;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaction logic for AddRemoveMeshProcessorControl.xaml
    /// </summary>
    public partial class AddRemoveMeshProcessorControl : IProcessorControl, ICanDropFilesToMainWindow, IAcceptedOrRejected, IOnPartAddedOrRemoved, ISelfTest
    {

        /// <summary>
        /// Shared click handler for the up and down slider buttons, told apart by comparing sender,
        /// so one body both raises and lowers. The branch is chosen by the processor's exact
        /// runtime type: GetType() equality does not match subclasses, so a type derived from one
        /// of the listed processors takes neither branch.
        /// </summary>
        private void buttonMoveUpDownBySlider_Click(object sender, RoutedEventArgs e)
        {
            // Both branches work on the selected part, so nothing happens while none is selected.
            if (PartToModifyCurrentlySelected == null) return;
            if (m_processor.GetType() == typeof(AddRemoveMeshProcessor) || m_processor.GetType() == typeof(NestingControls.NestingAddRemoveMeshProcessor) || m_processor.GetType() == typeof(CorrectWaxupProcessor))
            {
                // The finally block flushes pending mesh-changed events and re-subscribes the
                // handler even if a transform throws, so the part is not left detached from
                // p_OnMeshChanged.
                try
                {
                    PartToModifyCurrentlySelected.OnMeshChanged -= p_OnMeshChanged; //until the move or rotation gets finished -> no events as the mesh is changing constantly

                    // A null slider value counts as zero, which turns a move into a no-op.
                    double transformationDistance = vsPlacementZ.Value ?? 0;

                    if (rbMove.IsSelected)
                    {
                        // The down button negates the distance, e.g. a slider value of 0.5 moves
                        // the parts by -0.5 along the chosen axis.
                        if (sender == buttonMoveDownBySlider)
                        {
                            transformationDistance = transformationDistance * (-1);
                        }

                        // Z is the default axis; X or Y replaces it only when its radio button is
                        // checked, so with neither checked the move is along Z.
                        Vec3 positionNew = new Vec3(0, 0, transformationDistance);

                        if (rbAxisX.IsChecked == true)
                        {
                            positionNew = new Vec3(transformationDistance, 0, 0);
                        }
                        else if (rbAxisY.IsChecked == true)
                        {
                            positionNew = new Vec3(0, transformationDistance, 0);
                        }

                        // The checked state of rbActiveMesh, with null treated as false, is passed
                        // on to pick which parts are returned; the result is copied into a fresh
                        // list before the loop.
                        List<ToothPart> partsToModify = new List<ToothPart>();
                        GetAllPartsToModifyDependingOnConfiguration(rbActiveMesh.IsChecked ?? false).ForEach(i => partsToModify.Add(i));

                        foreach (ToothPart part in partsToModify)
                        {
                            // Each part is registered for undo and backed up before its Location
                            // changes, so undo restores the position before the move; changing the
                            // order would store the moved state instead.
                            UndoRedoControlInformation.AddPart(part);
                            part.Backup_StoreData();
                            part.Location += positionNew;
                        }

                    }
                    else
                    {
                        // In scale mode the down button uses the reciprocal factor, so up then
                        // down restores the size: a slider value of 1.25 scales by 1.25 going up
                        // and by 0.8 going down.
                        if (sender == buttonMoveDownBySlider)
                        {
                            transformationDistance = (1 / transformationDistance);
                        }

                        // Axis selection works as in the move branch, with factor 1 on the
                        // untouched axes so they keep their size.
                        Vec3 scale = new Vec3(1, 1, transformationDistance);

                        if (rbAxisX.IsChecked == true)
                        {
                            scale = new Vec3(transformationDistance, 1, 1);
                        }
                        else if (rbAxisY.IsChecked == true)
                        {
                            scale = new Vec3(1, transformationDistance, 1);
                        }


                        // Scaling is about the part's own center, so the center stays in place
                        // while the part grows or shrinks. Only the selected part is scaled, not
                        // the configured set used for moves.
                        Matrix4 m1 = Matrix4.Scaling(scale, PartToModifyCurrentlySelected.GetCenter());

                        UndoRedoControlInformation.AddPart(PartToModifyCurrentlySelected);
                        PartToModifyCurrentlySelected.Backup_StoreData();
                        PartToModifyCurrentlySelected.Transform(m1);

                        // Stop followed by Start restarts the timer's interval, so each click
                        // postpones its tick and repeated clicks delay the geometry rebuild until
                        // they pause.
                        if (this._RecreateGeometryTimer != null)
                        {
                            this._RecreateGeometryTimer.Stop();
                            this._RecreateGeometryTimer.Start();
                        }
                    }
                }
                finally
                {
                    // Pending mesh-changed events are processed once here; removing before adding
                    // keeps exactly one subscription even if the handler was already attached.
                    PartToModifyCurrentlySelected.ProcessMeshChangedEvents(false, false);
                    PartToModifyCurrentlySelected.OnMeshChanged -= p_OnMeshChanged;
                    PartToModifyCurrentlySelected.OnMeshChanged += p_OnMeshChanged; //activate the event again 
                }
            }

            else if (m_processor.GetType() == typeof(CorrectJawRelationProcessor))
            {
                // Jaw-relation branch. The Z buttons of the correct-jaw panel read their own
                // slider, and all other senders read vsPlacementZ; either down button negates the
                // value.
                double transformationDistance = ((sender == btnCorrectJawPlacementZUp || sender == btnCorrectJawPlacementZDown) ? vsCorrectJawPlacementZ.Value : vsPlacementZ.Value) ?? 0;
                if (sender == buttonMoveDownBySlider || sender == btnCorrectJawPlacementZDown)
                {
                    transformationDistance = transformationDistance * (-1);
                }

                // Mesh parts are backed up through the processor, skipped when the property is
                // null. The selected part is also registered for undo before it moves.
                CorrectJawRelationProcessor?.BackupMeshParts();
                ToothPart p = PartToModifyCurrentlySelected;
                UndoRedoControlInformation.AddPart(p);
                p.Backup_StoreData();

                Scene actualScene = null;
                // Direction defaults to -1. A valid occlusal axis that points downward (z < 0)
                // flips it to +1. Otherwise, for a part whose jaw side is known, the distance is
                // scaled by the sign of the vertical offset from the part to a horizontal plane
                // through the first opposite-jaw tooth.
                int movementDirectionMulty = -1;
                if (!(p.AxisOcclusal.isNaN_Or_Infinity) && p.AxisOcclusal.z < 0)
                {
                    movementDirectionMulty *= -1; //fach um 
                }
                else
                {
                    if (p.IsLower != null)
                    {
                        // IsLower true picks the upper teeth as the opposite jaw, and false picks
                        // the lower teeth.
                        var p2 = p.IsLower ?? true ? TheJaw.UpperTeeth : TheJaw.LowerTeeth;
                        if (p2 != null && p2.Count > 0)
                        {
                            Vec3 planePoint = p2[0].Center ?? Vec3.NaN;
                            if (!planePoint.isNaN)
                            {
                                if (!p.GetCenter().isNaN)
                                {
                                    CPlane cplane = new CPlane(Vec3.AxisZ, planePoint);
                                    // The plane normal is Z, so projecting only changes z, and n.z
                                    // is +1 for a part below the plane and -1 for one above. For
                                    // example, distance 2 for a part above the plane becomes -2,
                                    // and the multiplier -1 then gives +2 on Z.
                                    Vec3 n = (cplane.projectPoint(p.GetCenter()) - p.GetCenter()).GetNormalized();
                                    transformationDistance *= n.z;

                                }

                            }
                        }
                    }

                }

                // The displacement is along world Z unless the correct-jaw case below replaces it.
                Vec3 displacement = new Vec3(0, 0, transformationDistance) * movementDirectionMulty;

                if (IsCorrectJawProcessor)
                {
                    if (!p.AxisOcclusal.isNaN_Or_Infinity)
                    {
                        // With a valid occlusal axis the world-Z result is replaced by motion
                        // against the normalized occlusal axis, so the direction multiplier no
                        // longer applies. transformationDistance still carries the down-button
                        // sign and, when the axis points upward, the plane sign from above.
                        displacement = -p.AxisOcclusal.GetNormalized() * transformationDistance;
                        if (sender == buttonMoveDownBySlider || sender == btnCorrectJawPlacementZDown)
                        {
                            displacement = -p.AxisOcclusal.GetNormalized() * transformationDistance;
                        }
                    }
                }

                p.Location += displacement;
                // The scene is redrawn at once so the user sees each step before the axis
                // visualization refresh.
                actualScene = GetScene();
                if (actualScene != null)
                {
                    actualScene.EnforceDrawNow();
                }

                if (IsCorrectJawProcessor)
                {
                    AxisVisualizationHideOrShowMarkerParts(true); //only switch off the planes for a better visibility of the real z-axis, which goes throgh the front pos and back pos of the patient
                    // Restarting the timer refreshes the axis visualization after the move.
                    RestartAxisVisualizationUpdateTimer();
                }

            }

        }

        /// <summary>
        /// rToolWindow is cleared in both cases, so a later call does nothing; the window is
        /// disposed and closed only when it hosts a Registration3DTool.
        /// </summary>
        private void closeRegistrationTool()
        {
            if (rToolWindow != null)
            {
                Registration3DTool _Registration3DTool = rToolWindow.Control as Registration3DTool;
                if (_Registration3DTool != null)
                {
                    _Registration3DTool.Dispose();
                    rToolWindow.Close();
                }
                rToolWindow = null;
            }
        }

        /// <summary>
        /// Launches the face-placement processor on all teeth of the jaw in its own window,
        /// skipping the launch-possibility check. Nothing happens if the host is not a
        /// DentalCADWindow or the launch returns no hosting window.
        /// </summary>
        protected async void buttonFaceCorrectPlacement_Click(object sender, RoutedEventArgs e)
        {
            DentalCADWindow hostDialogWindow = DentalCADWindow as DentalCADWindow; if (hostDialogWindow == null) return;
            ProcessorControlLaunchEventArgs args = await hostDialogWindow.LaunchProcessor(this, new ProcessorArgs(typeof(FaceCorrectPlacementProcessor), GetJaw().Teeth) { IgnoreProcessorLaunchCheckPossibility = true });
            if (args != null && args.HostingWindow != null)
            {
                // Freeform settings are saved before the tool can change them;
                // HostingWindow_Closed writes them back.
                _actualFreeformSettingsBackup = GetScene().FreeformSettings; //Backup current freeforming settings                                                                             
                overlayRectangle.ShowingMessage = ConfigBase.Translation.StringFormat("UIBlockingOverlayShowingMessageText", ConfigBase.Translation["DentalProcessors.FaceCorrectPlacementProcessor.Title"]);
                overlayRectangle.ShowingIcon = ConfigBase.Icon["Alert.Circle.Outline.Icon_48x48"];
                overlayRectangle.Visibility = Visibility.Visible; //disable user controls                       
                // Removing before adding keeps one subscription per window even if the handlers
                // are attached again for the same window.
                args.HostingWindow.Closed -= HostingWindow_Closed;
                args.HostingWindow.Closed += HostingWindow_Closed;

                args.HostingWindow.ContentRendered -= HostingWindow_ContentRendered;
                args.HostingWindow.ContentRendered += HostingWindow_ContentRendered;

            }
        }

        /// <summary>
        /// Places the tool window at the bottom-right corner of this control's window using the
        /// tool's rendered size; ActualWidth and ActualHeight are only known after rendering, hence
        /// ContentRendered.
        /// </summary>
        private void HostingWindow_ContentRendered(object sender, EventArgs e)
        {
            DentalToolWindow tw = (sender as DentalToolWindow); if (tw == null || tw.IsDisposed) return;
            tw.Left = Window.GetWindow(this).Left + Window.GetWindow(this).Width - tw.ActualWidth;
            tw.Top = Window.GetWindow(this).Top + Window.GetWindow(this).Height - tw.ActualHeight;
        }

        /// <summary>
        /// Detaches both handlers from the closing tool window. If a scene exists, it then restores
        /// the freeform settings, removes the overlay and recomputes the correction; with no scene
        /// the overlay stays visible.
        /// </summary>
        private void HostingWindow_Closed(object sender, EventArgs e)
        {
            if (sender is DentalToolWindow) (sender as DentalToolWindow).Closed -= HostingWindow_Closed;
            if (sender is DentalToolWindow) (sender as DentalToolWindow).ContentRendered -= HostingWindow_ContentRendered;
            if (GetScene() == null) return;
            GetScene().FreeformSettings = _actualFreeformSettingsBackup; //Restore the freeform view
            overlayRectangle.Visibility = Visibility.Collapsed; //enable user controls                       
            UpdateCorrection(true);
        }

        /// <summary>
        /// On every change, copies the UI selection of part types found in both jaws into the
        /// processor as a fresh list of part types.
        /// </summary>
        private void SelectedPartTypesWhatAreSimultaneouslyLocatedLnBothJaws_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsCorrectJawProcessor)
            {
                CorrectJawRelationProcessor.PartTypesWhatAreSimultaneouslyLocatedLnBothJawsToAccept = SelectedPartTypesWhatAreSimultaneouslyLocatedLnBothJaws.Select(v => v.ToothPartType).ToList();
            }
        }
        private void MultipleGeometryObjectAvailableToEditSelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            //in some rare cases a second CollectionChanged-Event might occur until the UI was freshly initialized. 
            //To avoid it we need to set a flag (otherwise the fresh initialzed UI might be overwritten without any changes)
            try
            {
                // The flag is reset in finally, so it cannot stay set when one of the init steps
                // throws.
                _isCollectionChangedInProgress = true;

                // Selecting the _entryAll entry enables editing of the selected parts and locks
                // parametric repositioning. Otherwise the single-selection cache is cleared, and
                // parametric repositioning stays available only when at most one item is selected
                // (a null selection counts as one).
                if (MultipleGeometryObjectAvailableToEditSelectedItems.Contains(_entryAll))
                {
                    EditAnyMeshFromAllowedPerClick = true; // select _entryAll allows to change any part with icons in the 3D-viewer
                    // Only parts that are both in PartsToModify and in the current selection get
                    // FreeformingAllowed; other parts keep their flag.
                    PartsToModify.Where(item => PartsToModifyCurrentlySelected.Contains(item)).ForEach(p => p.FreeformingAllowed = true);
                    expParametricRepositioning.IsExpanded = false;
                    expParametricRepositioning.IsEnabled = false;
                }
                else
                {
                    EditAnyMeshFromAllowedPerClick = false; // deselect all
                    _PartToModifyCurrentlySelected = null; //reset currently selected item

                    if (cbChooseMeshToEdit.SelectedItems?.Count > 1)
                    {
                        PartsToModify.Where(item => MultipleGeometryObjectAvailableToEditSelectedItems.Contains(item)).ForEach(p => p.FreeformingAllowed = true);
                        expParametricRepositioning.IsExpanded = false;
                        expParametricRepositioning.IsEnabled = false;
                    }
                    else
                    {
                        expParametricRepositioning.IsEnabled = true;
                    }
                }

                // Once the selection state is settled, the dependent UI is rebuilt in order:
                // correct jaw, sliders, property view, matrix buttons (only when that expander is
                // visible, enabled and expanded), then the rotation control.
                SetCorrectJawDependingOnSelectedMesh();

                InitValueSliderState();

                InitObjectPropertyVisualizer();

                if (UIHelper.IsUIElementVisibleAndEnabled(rbMatrix) && rbMatrix.IsExpanded)
                {
                    InitMatrixButtons();
                }

                CreateRotationControl();
                RaisePropertyChanged("IsRenameAllowed");
            }
            finally
            {
                _isCollectionChangedInProgress = false;
            }
        }


        /// <summary>
        /// Builds a gingiva deformer for the antagonist jaw, then for the corrected jaw, awaiting
        /// each before handing it to the processor. The sender and event arguments are ignored, so
        /// other handlers call this with nulls; being async void, its exceptions do not reach those
        /// callers.
        /// </summary>
        private async void cbAutoAdjustGingiva_Checked(object sender, RoutedEventArgs e)
        {
            if (IsCorrectJawProcessor)
            {
                CorrectJawRelationProcessor.VirtualGingivaWithToothDeformerSet(await CreateVirtualGingivaWithTeethDeformer(_antagonistJaw));
                CorrectJawRelationProcessor.VirtualGingivaWithToothDeformerSet(await CreateVirtualGingivaWithTeethDeformer(_actualCorrectJaw));
            }
        }

        /// <summary>
        /// Clears all deformers and stores the checkbox state, so
        /// KeepOcclusionPlacementFixed_Selected can restore it when the box becomes visible again.
        /// </summary>
        private void cbAutoAdjustGingiva_Unchecked(object sender, RoutedEventArgs e)
        {
            if (IsCorrectJawProcessor)
            {
                CorrectJawRelationProcessor.VirtualGingivaWithToothDeformerClearAll();
                cbAutoAdjustGingivaLastState = cbAutoAdjustGingiva.IsChecked;
            }
        }

        /// <summary>
        /// Unsegmented jaws are always shown, using the configured opacity or their own when that
        /// setting is unset. For other parts a configured gingiva opacity of 0 hides the part and
        /// any other value shows it with that opacity; when the setting is null they are left
        /// untouched.
        /// </summary>
        private void ShowPartsToModify()
        {
            foreach (ToothPart part in m_processor.GetAllPartsToModify(false))
            {
                if (part.PartType == ToothPartType.unsegmentedJaw)
                {
                    part.Visible = true;
                    part.Opacity = ApplicationSettings.CorrectJawRelationUnsegmentedJawOpacity ?? part.Opacity;
                    continue;
                }

                if (ApplicationSettings.CorrectJawMovementKeepToothPlacementFixedGingivaOpacity != null)
                {
                    if (ApplicationSettings.CorrectJawMovementKeepToothPlacementFixedGingivaOpacity.Value == 0)
                    {
                        part.Visible = false;
                        continue;
                    }
                    else
                    {
                        part.Opacity = ApplicationSettings.CorrectJawMovementKeepToothPlacementFixedGingivaOpacity.Value;
                        part.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the control for a newly chosen jaw in correct-jaw mode. It returns early
        /// without a jaw, outside correct-jaw mode, or when the processor has no parts to modify.
        /// Toggle and expander states are captured first and written back at the end, because the
        /// re-initialization in between can change them.
        /// </summary>
        private void btnJawChanged_Checked(object sender, RoutedEventArgs e)
        {
            if (GetJaw() == null) return;
            if (!(IsCorrectJawProcessor) || m_processor.GetAllPartsToModify(false).Count == 0) return;

            bool? correctAntagonistOC = buttonCorrectAntagonistOC.IsChecked;
            bool? correctAntagonistXY = buttonCorrectAntagonistXY.IsChecked;
            bool? correctAntagonistFree = buttonCorrectAntagonistFree.IsChecked;

            bool expCorrectJawParametricRepositioningZExpandedBackup = expCorrectJawParametricRepositioningZ.IsExpanded;
            bool expParametricRepositioningUpDownExpandedBackup = expParametricRepositioningUpDown.IsExpanded;

            // For a single jaw, the pending correction is applied and the processor's jaw
            // selection is reset. If no jaw part results, an error is shown and the handler stops
            // before any UI rebuild.
            if (AreCurrentJawsBoth == false)
            {
                UpdateCorrection(switchOffListeningToPartChangedEvent: false);

                CorrectJawRelationProcessor.ResetCurrentlySelectedJaw();
                ToothPart actualCorrectJaw = CorrectJawRelationProcessor.CurrentlySelectedJawPart;
                if (actualCorrectJaw == null)
                {
                    SolverenMessageBox.Show(ConfigBase.Translation["AddRemoveMesh.CorrectJawRelationAllowToKeepRelativeToothPlacementFixed.Error"], "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                //because of the jaw ortho position correction, we might need to however to set a matrix which is also valid for the prepared model only (on my case lower jaw)
                SetCorrectJawRelationProcessorMatrixBeforTransformation(actualCorrectJaw);

            }
            // The cache is flushed before Teeth is reassigned, so the applicable teeth are worked
            // out again for the new jaw.
            m_processor.ApplicableTeethFlushCache();
            m_processor.Teeth = GetJaw().Teeth;
            cbToothPartType2Load.SelectedItem = ToothPartType.unsegmentedJaw;

            // Undo information is created only when missing and is shared with the freeform undo
            // control; removing before adding keeps a single success handler.
            if (UndoRedoControlInformation == null) UndoRedoControlInformation = new UndoRedoControlInformation();
            undoRedoControlFreeform.UndoRedoControlInformation = UndoRedoControlInformation;
            UndoRedoControlInformation.OnUndoRedoActionSuccessEvent -= m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent;
            UndoRedoControlInformation.OnUndoRedoActionSuccessEvent += m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent;
            m_processor.UndoActionStoreBackup(false);

            // The selection handlers are called directly with null arguments to refresh the part
            // list and the tab state.
            cbToothPartType2Load_SelectionChanged(null, null);
            tab_SelectionChanged(null, null);

            if (OnlineHelpButton != null)
            {
                OnlineHelpButton.Keyword = "DentalProcessors.CorrectJawRelationProcessor.OnlineHelp";
            }

            ClearArticulatorResultsOnDemand(this);

            rbAxis.Visibility = Visibility.Collapsed;

            if (ApplicationSettings.CorrectJawRelationAllowToKeepRelativeToothPlacementFixed && CorrectJawRelationProcessor.GetProcessorSpecificPartsToModifyReconstructionsOnlyFromAntagonist().Count > 0)
            {
                cbKeepOcclusionPlacementFixed.Visibility = Visibility.Visible;
                EnableListBoxItem(cbKeepOcclusionPlacementFixed);
            }

            m_processor.GetModifiedParts().Add(ToothPartType.Margin); // the margin line will be used in some cases for compensating a possbile change in height                 

            SelectedPartTypesWhatAreSimultaneouslyLocatedLnBothJaws.CollectionChanged -= SelectedPartTypesWhatAreSimultaneouslyLocatedLnBothJaws_CollectionChanged;
            SelectedPartTypesWhatAreSimultaneouslyLocatedLnBothJaws.CollectionChanged += SelectedPartTypesWhatAreSimultaneouslyLocatedLnBothJaws_CollectionChanged;

            // The combo box for both-jaw part types is hidden when there are no such types.
            if (PartTypesWhatAreSimultaneouslyLocatedLnBothJaws.Count < 1)
            {
                cbPartTypesWhatAreSimultaneouslyLocatedLnBothJaws.Visibility = Visibility.Collapsed;                
            }

            // Each keep-occlusion option is disabled when the processor offers no matching parts;
            // if both items end up collapsed, both are disabled as well.
            if (CorrectJawRelationProcessor.GetProcessorSpecificPartsToModifyReconstructionsOnlyFromAntagonist().Count < 1)
            {
                DisableListBoxItem(cbKeepOcclusionPlacementFixed);
            }

            if (CorrectJawRelationProcessor.GetProcessorSpecificPartsToModify().Count < 1)
            {
                DisableListBoxItem(cbKeepOcclusionPlacementFixedExceptDesigned);
            }
            else
            {
                cbKeepOcclusionPlacementFixedExceptDesigned.Visibility = Visibility.Visible;
                EnableListBoxItem(cbKeepOcclusionPlacementFixedExceptDesigned);
            }

            if (cbKeepOcclusionPlacementFixed.Visibility == Visibility.Collapsed && cbKeepOcclusionPlacementFixedExceptDesigned.Visibility == Visibility.Collapsed)
            {
                DisableListBoxItem(cbKeepOcclusionPlacementFixed);
                DisableListBoxItem(cbKeepOcclusionPlacementFixedExceptDesigned);
            }

            // Keep-fixed-except-designed is preselected only when both settings allow it, the jaw
            // holds prosthetic teeth only, the case is a full or single-arch denture, and the item
            // is enabled.
            if (ApplicationSettings.CorrectJawRelationAllowToKeepRelativeToothPlacementFixed && ApplicationSettings.CorrectJawRelationKeepOcclusionPlacementFixedExceptDesignedIfIsFullDentureOrSingleArchDentureCase && ThereAreProstheticTeethOnly && GetJaw().IsFullDentureOrSingleArchDentureCase)
            {
                if (cbKeepOcclusionPlacementFixedExceptDesigned.IsEnabled)
                {
                    cbKeepOcclusionPlacementFixedExceptDesigned.IsSelected = true;
                }
            }

            buttonRemove.IsEnabled = PartsToModifyCurrentlySelected.Count > 0;

            // Gingiva deformers are rebuilt for the new jaw only when two-jaw mode is possible,
            // the checkbox is visible and checked, and keep-occlusion is on.
            if (IsTwoJawsModePossible && cbAutoAdjustGingiva.Visibility == Visibility.Visible)
            {
                if (cbAutoAdjustGingiva.IsChecked == true)
                {
                    if (KeepOcclusionToggleButton.IsChecked == true)
                    {
                        cbAutoAdjustGingiva_Checked(null, null);
                    }
                }
            }

            // Without the keep-relative setting, every both-jaw part type starts out selected.
            // Each Add fires the collection handler subscribed above, which pushes the current
            // list to the processor.
            if (IsCorrectJawProcessor && ApplicationSettings.CorrectJawRelationAllowToKeepRelativeToothPlacementFixed == false && PartTypesWhatAreSimultaneouslyLocatedLnBothJaws.Count > 0)
            {
                foreach (ToothPartTypeTranslated item in PartTypesWhatAreSimultaneouslyLocatedLnBothJaws)
                {
                    SelectedPartTypesWhatAreSimultaneouslyLocatedLnBothJaws.Add(item);
                }
            }

            if (ApplicationSettings.CorrectJawRelationAllowToKeepRelativeToothPlacementFixed)
            {
                if (KeepOcclusionToggleButton.IsChecked == true)
                {
                    EnableListBoxItem(cbKeepOcclusionPlacementFixed);
                    EnableListBoxItem(cbKeepOcclusionPlacementFixedExceptDesigned);
                }
            }

            // The toggle and expander states captured at the start are restored here.
            buttonCorrectAntagonistOC.IsChecked = correctAntagonistOC;
            buttonCorrectAntagonistXY.IsChecked = correctAntagonistXY;
            buttonCorrectAntagonistFree.IsChecked = correctAntagonistFree;
            expCorrectJawParametricRepositioningZ.IsExpanded = expCorrectJawParametricRepositioningZExpandedBackup;
            expParametricRepositioningUpDown.IsExpanded = expParametricRepositioningUpDownExpandedBackup;

            PartsToModifyCurrentlySelectedSaveOrigialInfoToMetadata();

            // These notifications refresh bindings that depend on the processor type and on the
            // chosen jaw.
            RaisePropertyChanged("IsCorrectJawOrAntagonistProcessor");
            RaisePropertyChanged("IsCorrectJawProcessor");
            RaisePropertyChanged("CorrectJawRelationAllowToKeepRelativeToothPlacementFixed");
            RaisePropertyChanged("IsAntagonistProcessor");
            RaisePropertyChanged("ButtonMoveUpBySliderDescription");
            RaisePropertyChanged("ButtonMoveDownBySliderDescription");
            RaisePropertyChanged("IsScallingCheckBoxVisible");
            RaisePropertyChanged("IsViewerShowAxesCheckBoxVisible");
            RaisePropertyChanged("PartTypesWhatAreSimultaneouslyLocatedLnBothJaws");

            UpdateTransparencyAndVisibilityFlag();

            UpdategrdPartsToMoveWithScanDataValidity();
        }

        /// <summary>
        /// The parts grid is enabled only when at least one keep-occlusion item is both visible and
        /// enabled; the items' selection state does not enter this test.
        /// </summary>
        private void UpdategrdPartsToMoveWithScanDataValidity()
        {
            bool keepOcclusionChecked = cbKeepOcclusionPlacementFixed.IsVisible && cbKeepOcclusionPlacementFixed.IsEnabled;
            bool keepOcclusionExceptDesignedChecked = cbKeepOcclusionPlacementFixedExceptDesigned.IsVisible && cbKeepOcclusionPlacementFixedExceptDesigned.IsEnabled;
            if (keepOcclusionChecked || keepOcclusionExceptDesignedChecked)
            {
                grdPartsToMoveWithScanData.IsEnabled = true;
            }
            else
            {
                grdPartsToMoveWithScanData.IsEnabled = false;
            }
        }

        /// <summary>
        /// Free mode clears the deformers, hides the gingiva checkbox, unselects and disables both
        /// keep-occlusion items, then re-evaluates the parts grid. The hourglass shows for the
        /// duration of the using block.
        /// </summary>
        private void MoveAllPartsInSameJaw_Selected(object sender, RoutedEventArgs e)
        {
            if (!IsCorrectJawProcessor) return;
            using (new HourGlassHolder())
            {
                CorrectJawRelationProcessor.Mode = CorrectJawRelationMode.Free;
                CorrectJawRelationProcessor.VirtualGingivaWithToothDeformerClearAll();
                cbAutoAdjustGingiva.Visibility = Visibility.Collapsed;
                cbKeepOcclusionPlacementFixed.IsSelected = false;
                cbKeepOcclusionPlacementFixedExceptDesigned.IsSelected = false;
                DisableListBoxItem(cbKeepOcclusionPlacementFixed);
                DisableListBoxItem(cbKeepOcclusionPlacementFixedExceptDesigned);
                UpdategrdPartsToMoveWithScanDataValidity();
            }
        }

        /// <summary>
        /// Switches to keep-tooth-placement-fixed mode. Deformers are cleared first; if the jaw
        /// holds restorations and the user cancels the warning, the handler returns and leaves the
        /// mode unchanged.
        /// </summary>
        private void KeepOcclusionPlacementFixed_Selected(object sender, RoutedEventArgs e)
        {
            if (!IsCorrectJawProcessor) return;
            if (GetJaw() == null) return;
            using (new HourGlassHolder())
            {
                CorrectJawRelationProcessor.VirtualGingivaWithToothDeformerClearAll();

                if (!ThereAreProstheticTeethOnly && ShowWarningOnRestorationsAndContinue() == false)
                {
                    return;
                }

                CorrectJawRelationProcessor.Mode = CorrectJawRelationMode.KeepToothPlacementFixed;

                if (IsCorrectJawRelationAllowToKeepRelativeToothPlacementFixedAllowGingivaDeformerPossible)
                {
                    bool isChecked = cbAutoAdjustGingiva.IsChecked == true && cbAutoAdjustGingivaLastState == true; //isChecked must be kept due to the setting of the checkbox to Visible -> force the Event Checked even the Checkbox is still uncheckt
                    cbAutoAdjustGingiva.Visibility = Visibility.Visible;
                    cbAutoAdjustGingiva.IsChecked = cbAutoAdjustGingivaLastState;

                    if (isChecked)
                    {
                        cbAutoAdjustGingiva_Checked(null, null);  //forces the visualization for antagonistJaw
                    }
                }

                // The toggle is set last, after the mode and the gingiva checkbox are configured.
                KeepOcclusionToggleButton.IsChecked = true;
            }
        }

        /// <summary>
        /// Asks only once per jaw. If no part carries the marker string yet, OK stamps every part
        /// with it, so later calls return true without asking; Cancel unchecks the keep-occlusion
        /// toggle and returns false.
        /// </summary>
        private bool ShowWarningOnRestorationsAndContinue()
        {
            if (GetJaw().AllParts.FirstOrDefault(v => v.GetMeshData_String("CorrectJawRelationAllowToKeepRelativeToothPlacementFixed") != null) == null)
            {
                if (SolverenMessageBox.Show(ConfigBase.Translation["AddRemoveMesh.CorrectJawRelationAllowToKeepRelativeToothPlacementFixed.Warning"], "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                {
                    GetJaw().AllParts.ForEach(v => v.SetMeshData_String("CorrectJawRelationAllowToKeepRelativeToothPlacementFixed", "CorrectJawRelationAllowToKeepRelativeToothPlacementFixed"));
                }
                else
                {
                    KeepOcclusionToggleButton.IsChecked = false;
                    return false;
                }
            }
            return true;
        }
    }
}
