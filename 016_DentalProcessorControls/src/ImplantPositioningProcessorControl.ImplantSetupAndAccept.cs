/*
 * Runs the interaction of the implant positioning step: it wires viewer events to the processor
 * state, places a new implant where the user clicked, matches the library selections to each
 * tooth's stored implant, abutment and interface configs, and ends the step through Accept or
 * Reject. AddNewImplantToScene creates the implant through the processor, focuses it, and then
 * refreshes its text, visualization, collision colouring and direction objects. Accept and Reject
 * both end in ShutDownImplantProcessorControl, which detaches the handlers and clears shared lists
 * and selections. Accept finalizes the processor's action before that call, and Reject undoes it.
 * The three Adjust methods all write SelectedLibraryEntry, SelectedType and SelectedSubtype, so a
 * later call overwrites what an earlier one set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalData.ImplantPlanning;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.ImplantPlanning.UtilityTools;
using DentalProcessorControls.Utility;
using DentalProcessors;
using GalaSoft.MvvmLight.CommandWpf;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using MessageBox = System.Windows.MessageBox;
using Size = System.Windows.Size;
using Timer = System.Threading.Timer;
using UserControl = System.Windows.Controls.UserControl;

namespace DentalProcessorControls
{
    public partial class ImplantPositioningProcessorControl : ImplantPlanningProcessorControlBase
    {

        #region gui events

        /// <summary>
        /// Sets up the mouse, keyboard and freeform handlers of one secondary view for the given
        /// state. Every handler is removed first, so calling this again for the same scene never
        /// subscribes a handler twice. With reattachEvents false the scene is left with none of
        /// these handlers.
        /// </summary>
        private void AdjustEventsAccordingToProcessorStateSecondaryView(ImplantPositioningProcessorState processorState, Scene viewScene, bool reattachEvents)
        {
            viewScene.OnMouseMoveOverObject -= Viewer_OnMouseMoveOverObject;
            viewScene.MouseMove -= Viewer_MouseMove;
            viewScene.OnViewerFreeformMovement -= PositionImplant_OnViewerFreeformMovement;
            viewScene.OnViewerFreeformMovementBegin -= PositionImplant_OnViewerFreeformMovementBegin;
            viewScene.OnMouseEnterObject -= ImplantPositioning_OnMouseEnterObject;
            viewScene.OnMouseLeaveObject -= ImplantPositioning_OnMouseLeaveObject;
            viewScene.MouseUp -= Viewer_MouseUp;
            viewScene.OnViewerKeyDown -= Viewer_OnViewerKeyStateChange;
            viewScene.OnViewerKeyUp -= Viewer_OnViewerKeyStateChange;
            viewScene.MouseWheel -= Viewer_MouseWheel;

            // Locked attaches nothing. SetNewImplant needs only hover, move and wheel.
            // PositionImplant adds the freeform movement, enter/leave, mouse-up and key handlers.
            // Any other state throws, so a new enum value must get its own case here.
            if (reattachEvents)
            {
                switch (processorState)
                {
                    case ImplantPositioningProcessorState.Locked:
                        // Nothing...
                        break;

                    case ImplantPositioningProcessorState.SetNewImplant:
                        viewScene.OnMouseMoveOverObject += Viewer_OnMouseMoveOverObject;
                        viewScene.MouseMove += Viewer_MouseMove;
                        viewScene.MouseWheel += Viewer_MouseWheel;
                        break;

                    case ImplantPositioningProcessorState.PositionImplant:
                        viewScene.OnViewerFreeformMovement += PositionImplant_OnViewerFreeformMovement;
                        viewScene.OnViewerFreeformMovementBegin += PositionImplant_OnViewerFreeformMovementBegin;
                        viewScene.OnMouseEnterObject += ImplantPositioning_OnMouseEnterObject;
                        viewScene.OnMouseLeaveObject += ImplantPositioning_OnMouseLeaveObject;
                        viewScene.MouseUp += Viewer_MouseUp;
                        viewScene.OnViewerKeyDown += Viewer_OnViewerKeyStateChange;
                        viewScene.OnViewerKeyUp += Viewer_OnViewerKeyStateChange;

                        viewScene.MouseWheel += Viewer_MouseWheel;
                        break;

                    default:
                        throw new Exception("Unknown Processor state (" + processorState + ")");
                }
            }
        }

        #endregion gui events

        #region interaction

        /// <summary>
        /// Called on event after user has clicked in the primary viewer.
        /// </summary>
        /// <param name="location">The position of the clicked surface mesh.</param>
        private void AddNewImplantToScene(Vec3 location)
        {
            // Without a processor, jaw or planning data there is nowhere to put the implant, so
            // the click is ignored.
            if (m_processor == null || Jaw == null ||
                Jaw.ImplantPlanningData == null)
                return;

            // All three part configs and the tooth must be set before an implant can be built.
            // Under a debugger this throws so the gap is noticed; otherwise the click is dropped
            // silently.
            if (CurrentlySelectedImplantConfiguration == null ||
                CurrentlySelectedAbutmentConfiguration == null ||
                CurrentlySelectedTitanBaseConfiguration == null ||
                CurrentTooth == null)
            {
                if (Debugger.IsAttached) throw new Exception("Part of currently selected configuration or CurrentTooth is null.");
                return;
            }

            Trace.WriteLine("AddNewImplantToScene.Started");
            using (new BenchmarkToken("AddNewImplantToScene"))
            using (new HourGlassHolder())
            {
                // Marked as changed before anything is created, so a later Reject asks the user
                // before undoing.
                ChangedSomething = true;
                DisposeImplantPreviews(true);

                // The start orientation is a rotation about Z by the jaw's top axis value, with
                // its sign chosen by the tooth number. For example, tooth 36 (> 30) rotates by
                // +JawAxisTop and tooth 16 rotates by −JawAxisTop. The part configs are passed as
                // Clone() results rather than as the selected objects themselves.
                var createdImplant = m_processor.CreateImplantAndAdditionalParts(
                    CurrentTooth, location,
                    Matrix4.Rotation(Vec3.AxisZ, GetJaw().ImplantPlanningData.JawAxisTop * (CurrentTooth.ToothNumber > 30 ? 1 : -1), location),
                    CurrentlySelectedImplantConfiguration.Clone(), CurrentlySelectedAbutmentConfiguration.Clone(), CurrentlySelectedTitanBaseConfiguration.Clone());

                // Each new implant starts from the default positioning visualization preset,
                // whatever preset was active before.
                ImplantPlanningHelper.CurrentImplantPlanningVisualizationPreset = new ImplantPlanningVisualizationPreset(ImplantPlanningViewTypeCollection.ImplantPositioningProcessorDefaultPositioning);

                // This check runs only under a debugger. In a normal run a null result would
                // instead fail at the rotation or focus calls below.
                if (Debugger.IsAttached)
                {
                    if (null == createdImplant || createdImplant.IsDisposedViewerObject) throw new Exception("Created implant was null or is already disposed.");
                }

                // The marker rotation is applied after creation and uses the currently selected
                // implant config, not the clone stored on the tooth.
                m_processor.RotateImplantWithMarkerInMesialDirection(createdImplant, CurrentlySelectedImplantConfiguration);

                // The implant is focused before the text, state and direction updates below, which
                // act on the focused implant and current tooth.
                ImplantPlanningHelper.FocusedImplant = createdImplant;

                using (new BenchmarkToken("AddNewImplantToScene.Finish"))
                {
                    ImplantPlanningHelper.UpdateImplantTextObject(createdImplant, true);

                    UpdateProcessorState();

                    // always reset the implant visualization mode
                    UpdateImplantVisualizationMode(ImplantVisualizationModes.Single(c => c.IsSelected).VisualizationMode);

                    // Collision detection runs against the parts listed in
                    // TestForCollisionsInImplantPlanning and colours the tooth parts by the
                    // result.
                    ImplantPositioningProcessor.RunCollisionDetectionAndColorToothPartsAccordingly(ToothPartTypeCollection.TestForCollisionsInImplantPlanning, GetJaw());

                    UpdateImplantDirectionsInAllViewersForCurrentTooth();

                    // These hover handlers are removed again in ShutDownImplantProcessorControl,
                    // which walks the applicable teeth that have an implant.
                    createdImplant.OnMouseEnterObject += Implant_OnMouseEnterObject;
                    createdImplant.OnMouseLeaveObject += Implant_OnMouseLeaveObject;
                }

                ImplantPlanningHelper.OnImplantPlanningConditionsChanged(this);

                // Raised so the apply-settings button re-evaluates whether it is enabled now that
                // an implant exists.
                RaisePropertyChanged("ApplyImplantSettingsButtonIsEnabled");
            }
            Trace.WriteLine("AddNewImplantToScene.Finished");

            // Runs after the hourglass and benchmark scopes have closed, as the last step of
            // placement.
            HideAbutmentSupportIfAvailable();
        }

        /// <summary>
        /// Matches the library, type and subtype selections to the current tooth's stored implant
        /// config. When the library no longer offers that config, the user is warned and the
        /// selection falls back to defaults.
        /// </summary>
        private void AdjustComboBoxesToImplantConfig()
        {
            ImplantConfig matchingImpConfig = null;
            var implantNotAvailableAnymore = false;

            if (CurrentTooth.ImplantConfigs != null && CurrentTooth.ImplantConfigs.ImplantForImplantPlanningConfig != null)
            {
                // The engineer receives a clone of the stored config, so editing it does not
                // change the tooth's config directly.
                _implantConfigEngineer.ImplantConfigToEngineer = CurrentTooth.ImplantConfigs.ImplantForImplantPlanningConfig.Clone();

                matchingImpConfig = ImplantLibrary.FindAvailableImplantConfig(CurrentTooth.ImplantConfigs.ImplantForImplantPlanningConfig, true);

                // No library match means the stored implant was removed from the library. The user
                // gets a warning titled with the tooth number, and the flag drives the fallback
                // below.
                if (matchingImpConfig == null)
                {
                    var title = ConfigBase.Translation[("ImplantPositioningProcessor.ReplacedLibraryNotification.Title")] + " " + CurrentTooth.ToothNumberForDisplay;
                    string message = ConfigBase.Translation[("ImplantPositioningProcessor.ReplacedLibraryNotification.Message")];
                    SolverenNotification.Show(message, title, MessageBoxImage.Warning, true);
                    implantNotAvailableAnymore = true;
                }
                else if (CurrentlySelectedImplantConfiguration == null)
                {
                    CurrentlySelectedImplantConfiguration = matchingImpConfig;
                }
            }

            if (matchingImpConfig == null)
            {
                IsTabSwitchOrBackupOngoing = false;
                // The first implant entry is selected when entries exist and either the stored
                // implant is gone or the selection popup is off. For example, popup on with a
                // still-available implant gives null, and popup off with three entries gives
                // ImplantEntries[0].
                SelectedLibraryEntry = ImplantEntries.Count > 0
                    && (implantNotAvailableAnymore || !ApplicationSettingsProviderImplantPlanning.Instance.UseImplantSelectionDialogPopup) ? ImplantEntries[0] : null;

                // An empty config is created so the type and subtype reads below never dereference
                // null.
                if (CurrentlySelectedImplantConfiguration == null)
                {
                    CurrentlySelectedImplantConfiguration = new ImplantConfig();
                }

                // Type and subtype each default to the first child of their parent, or null when
                // the parent is missing or has no children.
                SelectedType = CurrentlySelectedImplantConfiguration.SelectedLibraryEntry != null && CurrentlySelectedImplantConfiguration.SelectedLibraryEntry.TypeConfig.Count > 0 ?
                    CurrentlySelectedImplantConfiguration.SelectedLibraryEntry.TypeConfig.ElementAt(0) : null;

                SelectedSubtype = CurrentlySelectedImplantConfiguration.SelectedType != null && CurrentlySelectedImplantConfiguration.SelectedType.SubtypeConfig.Count > 0 ?
                    CurrentlySelectedImplantConfiguration.SelectedType.SubtypeConfig.ElementAt(0) : null;

                ClearAbutmentAndTitanBaseEntriesIfImplantIsChanged();

                // With the popup in use and the stored implant gone, the matching tooth entry is
                // given the config of the tooth's PlanningImplant part. The loop stops at the
                // first entry with the same tooth number.
                if (ApplicationSettingsProviderImplantPlanning.Instance.UseImplantSelectionDialogPopup)
                {
                    if (implantNotAvailableAnymore)
                    {

                        foreach (var toothentry in ToothEntries)
                        {
                            if (toothentry.Tooth.ToothNumber == CurrentTooth.ToothNumber)
                            {
                                var planningImplant = CurrentTooth[ToothPartType.PlanningImplant] as PlanningImplant;
                                var implantconfig = planningImplant.ImplantConfigSetForThisPart.ImplantConfig;
                                var libraryentry = implantconfig.SelectedLibraryEntry;
                                var implantype = implantconfig.SelectedType;
                                var subtype = implantconfig.SelectedSubtype;

                                toothentry.ImplantConfig = implantconfig;
                                break;
                            }

                        }
                    }
                }

            }
            else
            {
                // automaticallyselectchild is cleared around these three assignments so that the
                // matched type and subtype are assigned as they are. It is set back to true
                // afterwards.
                automaticallyselectchild = false;
                SelectedLibraryEntry = matchingImpConfig.SelectedLibraryEntry;
                SelectedType = matchingImpConfig.SelectedType;
                SelectedSubtype = matchingImpConfig.SelectedSubtype;
                automaticallyselectchild = true;
            }
        }

        /// <summary>
        /// Works like the implant version for the stock abutment. One difference is that a config
        /// missing from the library also removes the abutment from the tooth and the viewers, and
        /// resets the selection to an empty config.
        /// </summary>
        private void AdjustComboboxesToAbutmentConfig()
        {
            ImplantConfig matchingAbutConfig = null;

            if (CurrentTooth.ImplantConfigs != null && CurrentTooth.ImplantConfigs.StockAbutmentConfig != null)
            {
                _abutmentConfigEngineer.ImplantConfigToEngineer = CurrentTooth.ImplantConfigs.StockAbutmentConfig.Clone();

                matchingAbutConfig = ImplantLibrary.FindAvailableImplantConfig(CurrentTooth.ImplantConfigs.StockAbutmentConfig, true);
                if (matchingAbutConfig == null)
                {
                    var title = ConfigBase.Translation[("ImplantPositioningProcessor.ReplacedLibraryNotification.Abutment.Title")] + " " + CurrentTooth.ToothNumberForDisplay;
                    string message = ConfigBase.Translation[("ImplantPositioningProcessor.ReplacedLibraryNotification.Abutment.Message")];
                    SolverenNotification.Show(message, title, MessageBoxImage.Warning, true);
                    RemoveAbutmentFromToothAndViewers();

                    CurrentlySelectedAbutmentConfiguration = new ImplantConfig();
                }
            }

            // There are three outcomes. A matched config restores all three selections. If there
            // is no match but entries exist and the selected config has no library entry, the
            // first abutment entry and its first type and subtype are chosen. In every other case
            // the "no abutment" entry is selected. The last two outcomes also replace the engineer
            // with a fresh one.
            if (matchingAbutConfig != null)
            {
                automaticallyselectchild = false;
                SelectedLibraryEntry = matchingAbutConfig.SelectedLibraryEntry;
                SelectedType = matchingAbutConfig.SelectedType;
                SelectedSubtype = matchingAbutConfig.SelectedSubtype;
                automaticallyselectchild = true;
            }
            else if (AbutmentEntries.Any() && CurrentlySelectedAbutmentConfiguration != null && CurrentlySelectedAbutmentConfiguration.SelectedLibraryEntry == null)
            {
                SelectedLibraryEntry = AbutmentEntries[0] != null ? AbutmentEntries[0] : null;
                SelectedType = CurrentlySelectedAbutmentConfiguration.SelectedLibraryEntry != null && CurrentlySelectedAbutmentConfiguration.SelectedLibraryEntry.TypeConfig.Count > 0 ?
                    CurrentlySelectedAbutmentConfiguration.SelectedLibraryEntry.TypeConfig.ElementAt(0) : null;
                SelectedSubtype = CurrentlySelectedAbutmentConfiguration.SelectedType != null && CurrentlySelectedAbutmentConfiguration.SelectedType.SubtypeConfig.Count > 0 ?
                    CurrentlySelectedAbutmentConfiguration.SelectedType.SubtypeConfig.ElementAt(0) : null;
                _abutmentConfigEngineer = new ImplantConfigEngineer();
            }
            else
            {
                SelectedLibraryEntry = this.NoAbutmentEntry;
                _abutmentConfigEngineer = new ImplantConfigEngineer();
            }
        }

        /// <summary>
        /// Works like the abutment version for the abutment interface (titan base). When the config
        /// is missing, the interface is removed but the selected titan base config is left as it
        /// was.
        /// </summary>
        private void AdjustComboBoxesToTitanBaseConfig()
        {
            ImplantConfig matchingTitanConfig = null;

            if (CurrentTooth.ImplantConfigs != null && CurrentTooth.ImplantConfigs.AbutmentInterfaceConfig != null)
            {
                _interfaceConfigEngineer.ImplantConfigToEngineer = CurrentTooth.ImplantConfigs.AbutmentInterfaceConfig.Clone();

                matchingTitanConfig = ImplantLibrary.FindAvailableImplantConfig(CurrentTooth.ImplantConfigs.AbutmentInterfaceConfig, true);
                if (matchingTitanConfig == null)
                {
                    var title = ConfigBase.Translation[("ImplantPositioningProcessor.ReplacedLibraryNotification.Interface.Title")] + " " + CurrentTooth.ToothNumberForDisplay;
                    string message = ConfigBase.Translation[("ImplantPositioningProcessor.ReplacedLibraryNotification.Interface.Message")];
                    SolverenNotification.Show(message, title, MessageBoxImage.Warning, true);
                    RemoveInterfaceFromToothAndViewers();
                }
            }

            // A matched config restores library, type and subtype. Otherwise the first titan base
            // entry is chosen, or the "no TiBase" entry when there is none. The unmatched outcomes
            // also reset the interface engineer.
            if (matchingTitanConfig != null)
            {
                automaticallyselectchild = false;
                SelectedLibraryEntry = matchingTitanConfig.SelectedLibraryEntry;
                SelectedType = matchingTitanConfig.SelectedType;
                SelectedSubtype = matchingTitanConfig.SelectedSubtype;
                automaticallyselectchild = true;
            }
            else if (TitanBaseEntries.Any() && CurrentlySelectedTitanBaseConfiguration != null && CurrentlySelectedTitanBaseConfiguration.SelectedLibraryEntry == null)
            {
                SelectedLibraryEntry = TitanBaseEntries[0] != null ? TitanBaseEntries[0] : null;
                SelectedType = CurrentlySelectedTitanBaseConfiguration.SelectedLibraryEntry != null && CurrentlySelectedTitanBaseConfiguration.SelectedLibraryEntry.TypeConfig.Count > 0 ?
                    CurrentlySelectedTitanBaseConfiguration.SelectedLibraryEntry.TypeConfig.ElementAt(0) : null;
                SelectedSubtype = CurrentlySelectedTitanBaseConfiguration.SelectedType != null && CurrentlySelectedTitanBaseConfiguration.SelectedType.SubtypeConfig.Count > 0 ?
                    CurrentlySelectedTitanBaseConfiguration.SelectedType.SubtypeConfig.ElementAt(0) : null;
                _interfaceConfigEngineer = new ImplantConfigEngineer();
            }
            else
            {
                SelectedLibraryEntry = this.NoTiBaseEntry;
                _interfaceConfigEngineer = new ImplantConfigEngineer();
            }
        }

        #endregion interaction

        /// <summary>
        /// Tears the step down under an hourglass. It locks the events, restores the view settings,
        /// detaches every handler the step registered, disposes the widgets and the length
        /// manipulator, and clears the entry lists and selections. It is called from both Accept
        /// and Reject.
        /// </summary>
        protected override void ShutDownImplantProcessorControl()
        {
            using (new HourGlassHolder())
            {
                // Locked detaches all viewer handlers before anything is disposed, so no mouse
                // event reaches a half-disposed widget.
                AdjustEventsAccordingToProcessorState(ImplantPositioningProcessorState.Locked);
                // Mouse-wheel brightness/contrast is turned back on in all views, because the
                // positioning step takes over the wheel for its own handler.
                ImplantPlanningHelper.OpenedImplantPlanningViews.ForEach(ipv => ipv.DisableMouseWheelBrigthnessContrastModification = false);

                base.ShutDownImplantProcessorControl();

                UpdateFreeformSettings(true);
                UpdateImplantVisualizationMode(ImplantMeshVisualizationMode.BothHideToothParts);
                ImplantPlanningHelper.UpdateImplantTextObjects();
                ImplantPlanningHelper.UpdateImplantDirectionObjectsInAllSecondaryViews();
                // Every planning view goes back to a slice thickness of 5.
                ImplantPlanningHelper.SetSliceThickness(ImplantPlanningViewTypeCollection.All, 5d);

                SetFreeformingSettingsOfImplants(false);

                AddRemoveProcessorEventsForAllScenes(false);

                ImplantEntries.Clear();
                AbutmentEntries.Clear();

                SelectedLibraryEntry = null;
                SelectedSubtype = null;
                SelectedType = null;

                DisposeImplantPreviews(true);

                // The widget helper and the length manipulator are set to null after disposal, so
                // code running after shutdown must not use them.
                RotationWidgetHelper.Dispose();
                RotationWidgetHelper = null;

                ProstheticTranslationWidgetHelper.RemoveProstheticWidget();

                ImplantLengthManipulator.ImplantLengthChangedEvent -= ImplantLengthManipulator_ImplantLengthChangedEvent;
                ImplantLengthManipulator.ImplantLengthInitiatedEvent -= ImplantLengthManipulator_ImplantLengthInitiatedEvent;
                ImplantLengthManipulator.Dispose();
                ImplantLengthManipulator = null;

                // remove events.
                ImplantSafetyDistanceValueSlider.ValueChanged -= ImplantSafetyDistanceValueSlider_Changed;

                // Jaw, scene and helper events are static or long-lived, so leaving these
                // subscriptions would keep this control reachable and still reacting after the
                // step ends.
                GetJaw().OnToothPartChanged -= ImplantPositioningProcessorControl_OnToothPartChanged;
                GetJaw().DicomDataSettings.DensityReferenceChanged -= DicomDataSettings_DensityReferenceChanged;

                Scene.GetContextMenuStripContent -= Scene_GetContextMenuStripContent_Parallelization;
                Scene.GetContextMenuStripContent -= Scene_GetContextMenuStripContent;
                ImplantPlanningHelper.OpenImplantPlanningViewEvent -= OnOpenImplantPlanningView;
                ImplantPlanningHelper.CloseImplantPlanningViewEvent -= OnCloseImplantPlanningView;
                ImplantPlanningHelper.FocusedImplantChangedEvent -= ImplantPlanningHelper_FocusedImplantChangedEvent;
                ImplantPlanningHelper.ImplantTypeChangedEvent -= ImplantPositioningProcessorControl_OnImplantTypeChanged;
                GetJaw().OnToothChanged -= ImplantPositioningProcessorControl_OnToothChanged;

                ImplantPlanningHelper.TeethThatMayBeFocused = null;

                _reattachedProcessor = false;

                // Removes the hover handlers attached to each implant in AddNewImplantToScene, for
                // every applicable tooth that still has an implant.
                foreach (var tooth in m_processor.ApplicableTeeth)
                {
                    if (ImplantPlanningHelper.HasImplant(tooth))
                    {
                        var implant = tooth[ToothPartType.PlanningImplant] as PlanningImplant;
                        implant.OnMouseEnterObject -= Implant_OnMouseEnterObject;
                        implant.OnMouseLeaveObject -= Implant_OnMouseLeaveObject;
                    }
                }

                // The occlusal axis arrow is removed only in debug mode.
                if (ApplicationSettings.ImplantPlanningDebugMode)
                {
                    Scene.RemoveObject(_axisOcclusalDebugArrow, true);
                }

                if (ImplantLibraryManager.Instance.ObjectsToDisposeManually.Count > 0)
                {
                    // The list is only cleared here. Accept copies its entries before calling this
                    // method and disposes them after it has returned.
                    ImplantLibraryManager.Instance.ObjectsToDisposeManually.Clear();
                }

                // Closes the implant type tool window if it is open, so it does not outlive the
                // step it edits.
                var currentlyopeningimplanttypecontrol = (DentalToolWindow)(Application.Current.MainWindow as DentalCADWindow).IsToolWindowOpen(typeof(ChangeImplantTypeControl), true, int.MaxValue, false);
                if (currentlyopeningimplanttypecontrol != null)
                {
                    (Application.Current.MainWindow as DentalCADWindow).CloseToolWindow(typeof(ChangeImplantTypeControl), false);
                }

                // Favourites are saved on every shutdown, so changes persist whether the step was
                // accepted or rejected.
                ImplantLibraryFavorites.SaveImplantLibraryFavorites();

                // The combo boxes stay locked once the step is closed.
                IsComboBoxLocked = true;

                libFavsControl.DisposeOpeningComboboxHourglass();
                foreach (var openimplantplanningview in ImplantPlanningHelper.OpenedImplantPlanningViews)
                {
                    openimplantplanningview.UpdateOutliningRenderEffect();
                }
            }
        }

        #region accept and reject

        /// <summary>
        /// Called after the ImplantLoadAndPositioningControl is accepted.
        /// This method saves all settings and display (temporary) implants.
        /// </summary>
        /// <inheritdoc />
        public override bool Accept()
        {
            // A missing processor or jaw throws instead of returning false, because there is
            // nothing to accept.
            if (m_processor == null)
                throw new Exception("Tried to accept implant positioning, but processor is null");

            if (GetJaw() == null)
                throw new Exception("Tried to accept implant positioning, but jaw is null");

            // When the step has selectable teeth, the current tooth must have an implant.
            // Otherwise the user is told and the step stays open.
            if (SelectableTeeth.Count > 0 && !ImplantPlanningHelper.HasImplant(CurrentTooth))
            {
                SolverenMessageBox.Show(ConfigBase.Translation["ImplantPositioningProcessor.NoImplantSet.Message"],
                    ConfigBase.Translation["ImplantPositioningProcessor.NoImplantSet.Title"]);
                return false;
            }

            // Run collision detection, do not accept implant positioning if a non-ignored tooth part collides.
            if (!ImplantPositioningProcessor.RunCollisionDetectionAndInformUserAboutResult(GetJaw()))
            {
                return false;
            }

            // The base class accepts first. Only if it succeeds does the safety distance check
            // run.
            if (base.Accept())
            {
                IsComboBoxLocked = true;
                // If the invasive-parts safety distance is below the processor's warning
                // threshold, the user sees the threshold in millimetres and is offered Ok or
                // Cancel.
                if (GetJaw().ImplantPlanningData.SafetyDistanceInvasiveParts < m_processor.CollisionDetectionSafetyDistanceWarningThreshold)
                {
                    var choices = new List<MultiMessageBoxItemData>();
                    choices.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Ok"], "", ((ImageSource)ConfigBase.Icon["Ok.Icon"])));
                    choices.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"], "", ((ImageSource)ConfigBase.Icon["Cancel.Icon"])));

                    var answer = MultiMessageBoxMoveable.Show(ConfigBase.Translation["ImplantPositioningMeshInflationToLowWarning_Caption"] +
                        m_processor.CollisionDetectionSafetyDistanceWarningThreshold + " mm.",
                        ConfigBase.Translation["ImplantPositioningMeshInflationToLowWarning_Message"], Application.Current.MainWindow, choices);
                    // An answer of 1 sends the user back to the loading tab with the combo boxes
                    // unlocked, and the accept is refused.
                    if (answer == 1)
                    {
                        this.ImplantPositioningTabItem.IsSelected = false;
                        this.ImplantSettingsTabItem.IsSelected = false;
                        this.ImplantLoadingTabItem.IsSelected = true;
                        this.IsComboBoxLocked = false;

                        return false;
                    }
                }

                // The processor's action is finalized before shutdown, so the planned implants are
                // kept rather than undone.
                m_processor.FinalizeAction();

                // A copy is taken because ShutDownImplantProcessorControl clears the manager's
                // list. The copied objects are disposed only after shutdown has finished with
                // them.
                var objectsToDisposeManually = ImplantLibraryManager.Instance.ObjectsToDisposeManually.ToList();

                ShutDownImplantProcessorControl();
                // A tooth-changed event is raised after shutdown so listeners see the final
                // implant positions without this control's handlers attached.
                GetJaw().RaiseOnToothChanged(null, null, ToothChangedReason.ToothPositionChanged);

                if (objectsToDisposeManually.Count > 0)
                {
                    foreach (var manualdisposeobject in objectsToDisposeManually)
                    {
                        manualdisposeobject.Dispose();
                    }
                }

                // The current tooth is recorded as the one the step ended on.
                m_processor.LastToothWorkedOn = CurrentTooth;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Called after the ImplantLoadAndPositioningControl is rejected.
        /// This method discards all settings and displayings (temporary) impants.
        /// </summary>
        /// <inheritdoc />
        public override bool Reject()
        {
            // With no processor, or while user-control events are suppressed, rejecting does
            // nothing and reports success.
            if (m_processor == null || _suppressUserControlEvents)
                return true;

            // The user is asked only if something changed. Declining keeps the step open and
            // returns false.
            AskUserOnAcceptOrReject = true;
            if (_changedSomething && !AskForReject())
                return false;

            IsRejecting = true;
            IsComboBoxLocked = true;

            // The processor's action is undone before shutdown, which removes the implants placed
            // in this step.
            m_processor.UndoAction();

            ShutDownImplantProcessorControl();
            GetJaw().RaiseOnToothChanged(null, null, ToothChangedReason.ToothPositionChanged);

            return true;
        }

        #endregion accept and reject
    }
}
