/*
 * Implements the event handlers of a WPF control that drives a DICOM registration processor
 * (`m_processor`) through marker setting, best-fit and manual alignment, and evaluation. Most
 * handlers return early when `m_processor` is null. State changes raised by the processor arrive
 * in `Processor_OnRegistrationStateChangedEvent`, which sets the marker-setting state,
 * false-colour mode and the visual presets in a fixed order. Tool windows (the marker tool and the
 * mesh edit tool) are opened in a `ControlHost` that stays enabled while the main window is
 * disabled; their close paths dispose the tool and restore window, visibility and button state.
 * Some steps are posted to the dispatcher at `ContextIdle` so they run after pending UI work has
 * finished.
 */
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Forms;
using DentalProcessors;
using DentalNesting;
using DentalBaseDotNet;
using System.Numerics;
using DentalProcessorControls;
using System.Threading.Tasks;
using DentalProcessorControls.ImplantPlanning.UtilityTools;
using System.Diagnostics.Eventing.Reader;
using DentalProcessorControls.ImplantPlanning;

namespace DentalProcessorControls
{
    /// <summary>
    /// Interaktionslogik für RegisterDicomProcessorControl.xaml
    /// </summary>
    public partial class RegisterDicomProcessorControl : ImplantPlanningProcessorControlBase, INotifyPropertyChanged, IHotkeyHandler
    {
        /// <summary>
        /// Runs when the mesh edit tool host closes. A reject (`AcceptOrReject` false or null)
        /// rolls the registration mesh back to its backups; any other `EventArgs` type skips the
        /// rollback. Cleanup, the change check and the visual refresh then run in every case.
        /// </summary>
        private void CloseMeshEditToolWindow(object sender, EventArgs e)
        {
            if (m_processor == null)
                return;

            var eventArgs = e as ControlHostClosedEventArgs;
            if (eventArgs != null)
            {
                var acceptOrReject = (bool?)eventArgs.AcceptOrReject;
                // The rollback only happens when a registration mesh exists and its viewer object
                // is not disposed; a disposed mesh is left untouched.
                if (!acceptOrReject.GetValueOrDefault(false) && RegInfo is { DicomRegistrationMesh: { IsDisposedViewerObject: false } })
                {
                    // Restore the last valid Mesh Backup (restore 1 ID lower due to the reject action itself when closing this tool)
                    RegInfo.DicomRegistrationMesh.Backup_RestoreData(Math.Max(0, _dicomRegistrationMeshLastBackupIDBeforeMeshEdit - 1));
                    // For example, with a saved backup ID of 4, backup 3 is restored and every
                    // backup after 3 is removed. The `Math.Max` in the restore call keeps that ID
                    // from going below 0; the removal call has no such clamp.
                    RegInfo.DicomRegistrationMesh.Backup_RemoveAllAfterID(_dicomRegistrationMeshLastBackupIDBeforeMeshEdit - 1);
                }
            }
            
            if (_meshEditProcessorControl != null)
            {
                // Unhooks the Loaded handler before disposing, so a disposed control keeps no
                // reference back to this control.
                _meshEditProcessorControl.Loaded -= OnToolWindowOpenLoaded;
                _meshEditProcessorControl.Dispose();
                _meshEditProcessorControl = null;
            }
            if (_dicomSurfaceMeshEditProcessor != null)
            {
                _dicomSurfaceMeshEditProcessor.Dispose(); // Dispose implicitly sets the surface mesh view options to what they had before editing
                _dicomSurfaceMeshEditProcessor = null;
            }

            // The main window was disabled while the tool was open, so it has to be enabled again
            // here.
            var win = Window.GetWindow(this);
            if (win is { IsEnabled: false })
                win.IsEnabled = true;
            
            // A vertex count that differs from the count recorded before processing marks the
            // registration as changed since the processor started, even when the edit was
            // rejected.
            if (RegInfo is { DicomRegistrationMesh: not null } &&
                RegInfo.DicomRegistrationMesh.VertexCount != m_processor.DicomRegistrationMeshVertexCountUnprocessed)
                m_processor.RegistrationHasChangedSinceProcessorStart = true;

            RestoreDicomRegistrationMeshButtonIsEnabled = IsRestoreDicomRegistrationMeshPossible;
            
            IsBFRImprovementsRunning = false;

            // The preset and visibility refresh comes after the edit processor has been disposed,
            // so it works on the restored view options.
            if (m_processor != null)
                UpdateImplantPlanningVisualizationPreset(m_processor.CurrentProcessorState);
            
            UpdateViewerObjectVisibilitiesInPrimaryScene();
            ImplantPlanningHelper.DisallowOpeningOfSecondaryViews = false;

            if (DentalCADWindow != null)
                (DentalCADWindow as DentalCADWindow).UpdateButtonStates(false);
        }

        /// <summary>
        /// Discards the registration and awaits re-preparation before clearing markers. Marker
        /// setting then restarts at `SetMarker0`, and the current subprocessor action is rejected
        /// (`false`) as the last step.
        /// </summary>
        private async void DiscardRegistrationButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;
            
            m_processor.DiscardRegistrationInformation();
            
            await  m_processor.PrepareProcessorAction();
            
            DeleteAllMarkers();
            CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.SetMarker0;
            
            ResetAllEvaluationOptions();

            m_processor.AcceptOrRejectCurrentSubprocessorAction(false);
        }

        /// <summary>
        /// A right click hides the potential-marker previews. `HelpingPotentialMarker` may be null
        /// and is checked; `PrimaryPotentialMarker` is used without a check.
        /// </summary>
        private void RegisterDicomProcessorControl_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (m_processor == null)
                return;

            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                PrimaryPotentialMarker.Visible = false;
                
                if(HelpingPotentialMarker != null)
                    HelpingPotentialMarker.Visible = false;
            }
        }
        
        /// <summary>
        /// Also used by the Ctrl+B hotkey, which calls it with null arguments.
        /// </summary>
        private async void UndoBFRButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            UndoBestFitRegistrationOfSelectedRegistrationObject();
        }

        /// <summary>
        /// Resets marker setting to its first step and clears the evaluation choices, then
        /// recomputes the accept/reject buttons for the processor's current state.
        /// </summary>
        private void DeleteMarkersButton_Click(object sender, RoutedEventArgs e)
        {
            DeleteAllMarkers();
            
            CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.SetMarker0;
            
            ResetAllEvaluationOptions();
            UpdateAcceptRejectButtonState(m_processor.CurrentProcessorState);
        }

        /// <summary>
        /// Applies a new registration state. Marker setting stays locked in every state except
        /// `SetMarkers`.
        /// </summary>
        private void Processor_OnRegistrationStateChangedEvent(RegistrationStateChangedArguments args)
        {
            if (m_processor == null || args == null)
                return;

            if (args.NewRegistrationState != RegisterDicomProcessorState.SetMarkers)
            {
                CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.Lock;
            }
            else
            {
                CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.SetMarker0;
                // The DICOM viewer is minimized only when the processor's own current state is
                // also `SetMarkers`, not just the state in the event arguments.
                if (m_processor.CurrentProcessorState == RegisterDicomProcessorState.SetMarkers)
                    (DentalCADWindow as DentalCADWindow).MinimizeDicomViewer();
            }
            
            // Secondary views may not be opened while markers are being set.
            ImplantPlanningHelper.DisallowOpeningOfSecondaryViews = (args.NewRegistrationState == RegisterDicomProcessorState.SetMarkers);

            // False-colour distance display is on only in `BestFitEvaluation` and `Manual`.
            // `UpdateDistanceColoringOfSelectedRegistrationObject` does nothing while it is off.
            m_processor.FalseColorModeEnabled = (args.NewRegistrationState == RegisterDicomProcessorState.BestFitEvaluation || args.NewRegistrationState == RegisterDicomProcessorState.Manual);
            StartThreePointRegistrationButton.IsEnabled = (args.NewRegistrationState == RegisterDicomProcessorState.SetMarkers);

            // Visibility and button updates run after the marker state and false-colour flag are
            // set, because they depend on both.
            UpdateMarkerVisibility();
            
            UpdateImplantPlanningVisualizationPreset(args.NewRegistrationState);
            UpdateViewerObjectVisibilitiesInPrimaryScene();
            UpdateViewerObjectVisibilityInHelpingObjects();
            
            UpdateAcceptRejectButtonState(args.NewRegistrationState);
            UpdateControlContent(args.NewRegistrationState);

            ResetViewDirectionInHelpingView();
        }

        /// <summary>
        /// Places three fixed marker pairs by stepping the marker state through `SetMarker0`,
        /// `SetMarker1` and `SetMarker2`. In each step `UpdateMarker` is called once with `true`
        /// and once with `false`. Both scenes are then redrawn and marking is locked.
        /// </summary>
        private void Debug1Button_Click(object sender, RoutedEventArgs e)
        {
            CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.SetMarker0;
            UpdateMarker(true, new Vec3(-194.604736D, -228.759125D, 26.480904D));
            UpdateMarker(false, new Vec3(10.286277D, 102.906693D, -171.83754D));
            CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.SetMarker1;
            UpdateMarker(true, new Vec3(-176.258621D, -227.449829D, 26.124672D));
            UpdateMarker(false, new Vec3(28.705271D, 101.05249D, -171.872559D));
            CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.SetMarker2;
            UpdateMarker(true, new Vec3(-156.745728D, -193.164764D, 27.956203D));
            UpdateMarker(false, new Vec3(47.185944D, 65.67775D, -169.876556D));
            GetScene().EnforceDrawSoon();
            HelpingScene.EnforceDrawSoon();
            // Locking last stops a later click from overwriting the third pair.
            CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.Lock;
        }

        /// <summary>
        /// Same sequence as `Debug1Button_Click`, with a different fixed set of coordinates.
        /// </summary>
        private void Debug2Button_Click(object sender, RoutedEventArgs e)
        {
            CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.SetMarker0;
            UpdateMarker(true,new Vec3(-7.55828285217285D, -67.7378540039063D, 9.74621772766113D));
            UpdateMarker(false, new Vec3(17.7857055664063D, 23.6663818359375D, 3.66433906555176D));
            CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.SetMarker1;
            UpdateMarker(true, new Vec3(19.6396579742432D, -66.8434448242188D, 11.2213611602783D));
            UpdateMarker(false, new Vec3(-9.03263759613037D, 25.0439758300781D, 2.93952083587646D));
            CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.SetMarker2;
            UpdateMarker(true, new Vec3(30.4615783691406D, -38.2106323242188D, 13.0866470336914D));
            UpdateMarker(false, new Vec3(-21.0439434051514D, -2.02914428710938D, -2.23776578903198D));
            GetScene().EnforceDrawSoon();
            HelpingScene.EnforceDrawSoon();
            CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.Lock;
        }

        /// <summary>
        /// Opens the registration marker tool. Nothing happens without a DICOM object and a scene.
        /// </summary>
        private async void MarkerToolButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;
            
            if (base.DicomObject == null || base.GetScene() == null)
                return;

            // Show warning about losing current state...
            string lossWarning;
            // The confirmation appears only when a restore is possible and the registration is
            // finalized. Answering No leaves everything unchanged.
            if (IsRestorePossible && IsFinalized)
            {
                lossWarning = ConfigBase.Translation["ContinueWithOptionalAlignmentAndMarkFeaturesLossWarning"];
                if (System.Windows.MessageBox.Show(lossWarning, ConfigBase.Translation["ContinueWithOptionalAlignmentAndMarkFeaturesButtonTitle"], MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
            }

            // Rolls the processor back to its snapshot up to `SetMarkers` before the tool takes
            // over.
            m_processor.RestoreProcessorFromLastSnapshotUntilState(RegisterDicomProcessorState.SetMarkers);

            // All three callbacks (accept, reject and window close) end in
            // `CloseRegistrationMarkerToolAndEnableHostControl`.
            RegisterDicomRegistrationMarkerToolControl markerToolControl = new RegisterDicomRegistrationMarkerToolControl
            {
                IsAddedToPropertyWindow = false,
                AcceptRegistrationMarkerToolResults = AcceptRegistrationMarkerToolResults,
                RejectRegistrationMarkerToolResults = RejectRegistrationMarkerToolResults,
                CloseRegistrationMarkerToolWindow = CloseRegistrationMarkerToolWindow,

                // Add Properties
                IsManuallyAligned = m_processor.IsRegistrationInfluencedManuallySinceProcessorStart,
            };

            ControlHost host = AddControlHost(markerToolControl);

            // The tool width comes from the panel that `AddControlHost` placed the host in, so it
            // must be read after the host is added.
            markerToolControl.Width = ((System.Windows.Controls.Panel)host.Parent).ActualWidth;
            markerToolControl.Loaded += OnToolWindowOpenLoaded;

            // The host takes 75% of this control's size and cannot shrink below it; an 800×600
            // control gives a 600×450 host.
            host.Width = host.MinWidth = 0.75 * ActualWidth;
            host.Height = host.MinHeight = 0.75 * ActualHeight;

            IsBFRImprovementsRunning = true;

            // Disables the main window but keeps the host enabled, so the tool is the only
            // interactive part until it closes.
            DentalCADWindow.IsEnabled = false;
            host.IsEnabled = true;

            CurrentMarkerSettingState = RegisterDicomProcessorMarkerSettingState.Lock;
            DeleteAllMarkers();

            // The registration information is backed up before the processor enters
            // `ImproveRegistration`.
            m_processor.BackupRegistrationInformation();
            
            await  m_processor.EnterState(RegisterDicomProcessorState.ImproveRegistration);
        }
        
        /// <summary>
        /// Accepting stores the feature labelling and deformation weights before the tool closes;
        /// rejecting or closing the window stores nothing.
        /// </summary>
        private void AcceptRegistrationMarkerToolResults(object sender, RoutedEventArgs e)
        {
            m_processor.UpdateFeatureLabelingAndStoreDeformationWeightsOfRegistrationObject();
            CloseRegistrationMarkerToolAndEnableHostControl();
        }

        private void RejectRegistrationMarkerToolResults(object sender, RoutedEventArgs e)
        {
            CloseRegistrationMarkerToolAndEnableHostControl();
        }

        private void CloseRegistrationMarkerToolWindow(object sender, CancelEventArgs e)
        {
            CloseRegistrationMarkerToolAndEnableHostControl();
        }

        /// <summary>
        /// Choosing an evaluation option turns off freeforming and resets the manual registration
        /// matrix of the selected object.
        /// </summary>
        private void rbEvaluationOption_Checked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || RegInfo == null || RegInfo.SelectedRegistrationObject == null)
                return;

            // Update IsEnabled Status of Accept/Reject Result Buttons

            UpdateAcceptRejectButtonState(m_processor.CurrentProcessorState);
            
            m_processor.TurnOffFreeformingForSelectedRegistrationObject();
            UpdateManualRegistrationMatrixAndResetSelectedRegistrationObject(GetJaw(), GetScene(), RegInfo, DicomObject);

            // Auto-accept is posted at `ContextIdle` so it runs after the button and matrix
            // updates have been processed.
            System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                InvokeAutoAcceptOnControl();
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }

        private void OnOpenImplantPlanningView(object sender, ImplantPlanningEventArgs eventArgs)
        {
            if (eventArgs == null || eventArgs.ipv == null || Jaw == null || RegInfo == null || RegInfo.SelectedRegistrationObject == null || m_processor == null)
                return;

            // Only panoramic views are switched to the panoramic registration visualization; other
            // views keep their mode.
            if (eventArgs.ipv.IsPanoramic)
                eventArgs.ipv.DicomVisualizationMode = VoxelationObject.VisualizationMode.PanoramicRegistration;
        }

        /// <summary>
        /// Manual tab: freeforming is turned on and the scene gets focus for direct manipulation.
        /// Best-fit or evaluation tab: freeforming is turned off in a deferred step.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_processor == null)
                return;

            if (manualAlignmentTab.IsSelected)
            {
                m_processor.TurnOnFreeformingForSelectedRegistrationObject();
                GetScene().Focus();
                return;
            }

            if (bestFitAlignmentTab.IsSelected || evaluationFinalAlignmentTab.IsSelected)
            {
                // Deferred to `ContextIdle`, so this runs after the synchronous state assignment
                // below for the evaluation tab.
                System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        if (bestFitAlignmentTab.IsSelected && m_processor.IsRegistrationInfluencedManuallySinceProcessorStart)
                        {
                            // Declining the undo re-selects the manual tab, which raises this
                            // handler again and turns freeforming back on.
                            var undoOccurred = AskToRejectManualRegistration();
                            if (undoOccurred == true)
                            {
                                UndoManualRegistrationOfSelectedRegistrationObject(GetJaw(), GetScene(), RegInfo, DicomObject);
                                m_processor.TurnOffFreeformingForSelectedRegistrationObject();
                            }
                            else
                                AlignmentTabs.SelectedItem = manualAlignmentTab;
                        }
                        else
                            m_processor.TurnOffFreeformingForSelectedRegistrationObject();
                    },
                    System.Windows.Threading.DispatcherPriority.ContextIdle);
            }

            // In evaluation, `Manual` is chosen when the user aligned by hand or no best-fit
            // result exists (zero matrix); otherwise `BestFitEvaluation` is used.
            if (evaluationFinalAlignmentTab.IsSelected)
            {
                if (m_processor.IsRegistrationInfluencedManuallySinceProcessorStart)
                    m_processor.CurrentProcessorState = RegisterDicomProcessorState.Manual;
                else
                    m_processor.CurrentProcessorState =
                        m_processor.RegInfo.IsBestFitRegistrationMatrixZero
                            ? RegisterDicomProcessorState.Manual
                            : RegisterDicomProcessorState.BestFitEvaluation;
            }
        }

        /// <summary>
        /// Rebuilds the distance colouring of the selected object only when false-colour mode is on
        /// and an update was requested. Clearing the flag limits the rebuild to once per request.
        /// </summary>
        private void UpdateDistanceColoringOfSelectedRegistrationObject(Viewer Viewer)
        {
            if(m_processor == null || m_processor.FalseColorModeEnabled == false)
                return;

            if (m_processor.IsDistanceColoringUpdateRequired)
            {
                m_processor.InitializeDistanceColoringOfSelectedRegistrationObject();
                m_processor.IsDistanceColoringUpdateRequired = false;
            }
        }

        /// <summary>
        /// Shows the false-colour scale for the selected object. It returns at once unless the
        /// colour error table is already calculated.
        /// </summary>
        private async void ExtractDeviationScale_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || RegInfo?.SelectedRegistrationObject == null ||
                !RegInfo.SelectedRegistrationObject.Get_IsColorErrorTabelCalculated())
                return;
            
            // Convert the 0.2mm margin's
            var colorValues =
                RegInfo.SelectedRegistrationObject.ConnectedSegmentColorObject.ColorValues.Select(c => c / 5f)
                    .ToArray();
            // Labels are sorted in descending order.
            var labels = RegInfo.SelectedRegistrationObject.Compute_ColorError_LabelStrings().Values
                .OrderByDescending(k => k)
                .ToArray();

            // The displayed range is the larger absolute extreme: `MinDist` −0.35 and `MaxDist`
            // 0.2 give "±0.35mm", rounded to three decimals.
            var deviation = Math.Max(Math.Abs(RegInfo.SelectedRegistrationObject.MinDist), Math.Abs(RegInfo.SelectedRegistrationObject.MaxDist));

            FalseColorBarSection.Visibility = Visibility.Visible;
            falseColorBar.ColorScale = colorValues;
            falseColorBar.LabelDescriptions = labels;
            FalseColorBarLabel.Content = "±" + Math.Round(deviation, 3) + "mm";

            N_Method nesting = RegInfo.SelectedRegistrationObject.RegistrationObjectInHelpingView;
            if (!RegInfo.SelectedRegistrationObject.Get_IsColorErrorTabelCalculated())
            {
                PerformingBestFitRegistrationLabel.Content =  ConfigBase.Translation["PerformDistanceMeasurementOnJawsLabel"];
                performingBestFitAlignmentContent.Visibility = Visibility.Visible;
                ExtractDeviationScaleButton.IsEnabled = false;
                progress.Value = 0;

                // Runs the colour error computation on a worker thread while a second task polls
                // its progress every 10 ms until the computation returns.
                await Task.Run(() =>
                {
                    if (nesting.Has_ColorErrorJawPreProcessingStarted())
                        nesting.Stop_ColorErrorJawPreProcessing();
                    else
                        nesting.Start_ColorErrorJawPreProcessing();


                    CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
                    Task updateTask =
                        Task.Run(() =>
                        {
                            while (!cancellationTokenSource.IsCancellationRequested)
                            {
                                progress.Dispatcher.InvokeAsync((() =>
                                {
                                    double progressPercentage = nesting.CustomProgressBarValue * 100;
                                    // Each tick moves the bar half the remaining distance towards
                                    // the target; from 0 towards 40 it shows 20, 30, 35.
                                    progress.Value += (progressPercentage - progress.Value) / 2.0;
                                }));
                                Thread.Sleep(10);
                            }
                        }, cancellationTokenSource.Token);

                    nesting.CalcColorError_ForceRefreshOfResults();

                    // Cancelling and then waiting ensures no further progress updates are queued
                    // after the bar is reset below.
                    cancellationTokenSource.Cancel();
                    updateTask.Wait();
                });

                progress.Value = 0;
                performingBestFitAlignmentContent.Visibility = Visibility.Collapsed;
                ExtractDeviationScaleButton.IsEnabled = true;
            }

            // Resets the colour progress and the calculated flag, then requests a distance
            // colouring rebuild before redrawing.
            RegInfo.SelectedRegistrationObject.SetColorProgress(0);
            RegInfo.SelectedRegistrationObject.SetIsColorErrorTabelCalculated(false);
            m_processor.IsDistanceColoringUpdateRequired = true;

            if (m_processor != null)
                m_processor.DistanceVisualizationMethod = 2;
            
            GetScene().EnforceDraw();
        }

        /// <summary>
        /// Ctrl+B, with Control as the only modifier, undoes the best-fit registration; every other
        /// key goes to the base handler.
        /// </summary>
        bool IHotkeyHandler.HandleHotkey(object sender, Key key)
        {
            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (key == Key.B)
                {
                    UndoBFRButton_Click(null, null);
                    return true;
                }
            }

            return base.HandleHotkey(sender, key);
        }

        /// <summary>
        /// When a tool window loads, zooms the primary scene to the selected object's oriented
        /// bounding box, scaled by `ZoomBoxScaleFactor`. This requires both a helping scene and a
        /// processor.
        /// </summary>
        private void OnToolWindowOpenLoaded(object sender, RoutedEventArgs e)
        {
            if (HelpingScene != null && m_processor != null)
            {
                if (m_processor.SelectedRegistrationObject != null)
                    GetScene().ZoomToBox(m_processor.SelectedRegistrationObject.ComputeOrientedBoundingBox().GetScaled(DentalProcessors.RegisterDicomProcessorBase.ZoomBoxScaleFactor));
            }
        }

        /// <summary>
        /// Shows the window for choosing extra objects to apply the registration to, when the
        /// processor asks for them. Asynchronous operation is paused while that selection is open
        /// and resumed when the event reports the end.
        /// </summary>
        private void Processor_OnAdditionalObjectsToApplyRegistrationStartEndEvent(bool askForObjects)
        {
            if (m_processor == null || RegInfo == null || DicomObject == null || GetScene() == null || GetJaw() == null)
                return;

            if (askForObjects)
            {
                // Use method in the window because that creates the host properly and makes sure no other host is active
                TransformObjectsAfterRegistrationSelectionWindow.InitAndShowWindow(m_processor, this, DentalCADWindow as DentalCADWindow, GetScene(), GetJaw(), DicomObject);
            }

            PauseAsyncOperation = askForObjects;
        }

        /// <summary>
        /// Starts the processor only if loading produced at least one registration object.
        /// </summary>
        private async void LoadJawScanButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_processor == null)
                return;

            // Load the Jaw only
            await LoadRegistrationObjectManually();

            // Check if jawscan could be loaded...
            if (HasAnyRegistrationObjects)
                ((IProcessorControl)this).PrepareControlAction(); // Execute "Start" in the processor ...
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateBackNextProceedingFlags();
        }

        /// <summary>
        /// When checked, the selected object is shown as the extracted prosthesis mesh (part type,
        /// display name and helping-view colour). When unchecked, its original part type is
        /// restored, the name override is cleared and the unsegmented-jaw colour is applied.
        /// </summary>
        private void UseAlignmentObjectAsProsthesisMesh_Clicked(object sender, RoutedEventArgs e)
        {
            if (m_processor == null || GetJaw() == null || GetJaw().ImplantPlanningData == null || GetJaw().ImplantPlanningData.RegistrationInformation == null)
                return;

            if (m_processor.SelectedRegistrationObject == null)
                return;

            if (GetScene() == null)
                return;

            if (useAlignmentObjectAsProsthesisMesh.IsChecked.GetValueOrDefault(false))
            {
                m_processor.SelectedRegistrationObject.RegistrationObjectInPrimaryView.PartType = ToothPartType.ch_DualScanExtractedProsthesisMesh;
                m_processor.SelectedRegistrationObject.RegistrationObjectInPrimaryView.NameOverrideForDisplay = DentalConfig.ConfigBase.Translation["DualScanExtractedProsthesisMesh"];
                m_processor.SelectedRegistrationObject.RegistrationObjectInHelpingView.ColorDiffuse = Config.ColorParams.GetColor("DualScanExtractedProsthesisMesh");
            }
            else
            {
                m_processor.SelectedRegistrationObject.RegistrationObjectInPrimaryView.PartType = m_processor.SelectedRegistrationObject.RegistrationObjectInPrimaryViewOriginalPartType;
                m_processor.SelectedRegistrationObject.RegistrationObjectInPrimaryView.NameOverrideForDisplay = string.Empty;
                m_processor.SelectedRegistrationObject.RegistrationObjectInHelpingView.ColorDiffuse = Config.ColorParams.GetColor("UnsegmentedJaw");
            }
        }

        /// <summary>
        /// Handles the processor's request to undo the manual alignment of the selected
        /// registration object.
        /// </summary>
        private void Processor_OnUndoManulAlignmentEvent()
        {
            if (m_processor == null)
                return;

            UndoManualRegistrationOfSelectedRegistrationObject(GetJaw(), GetScene(), RegInfo, DicomObject);
        }
    }
}
