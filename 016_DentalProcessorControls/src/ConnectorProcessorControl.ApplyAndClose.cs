/*
 * Holds the connector control's tab switching, its prompt about unapplied shape changes, its close
 * logic and its serialized apply of the connector shape. Switching to the free tab or closing the
 * control goes through AskToApplyUnappliedChanges, which may call applyConnectorShape. Each apply
 * call cancels the one before it and records its task in _applyConnectorShapeLastTask, so only the
 * newest call clears that field and the backup synchronizer. A counter shared by the apply calls
 * tells whether a newer call started in the meantime. UserBreakException from cancelled work is
 * caught in the event handlers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Media3D;
using System.Timers;
using System.Windows.Forms;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
    public partial class ConnectorProcessorControl
    {
        async void SelectionChangedHandler(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try {
                // The handler does nothing until a processor is attached and prepared and a scene
                // exists.
                if (m_processor == null || !m_isPrepared || GetScene() == null || GetScene() == null) return;
                ToothSelectionDisabled = true;

                if (tabFree.IsSelected) {
                    // The prompt is shown only when the event came from the tab control itself,
                    // not from selection changes that bubble up from child controls.
                    if (e != null && e.OriginalSource == tabControl) {
                        // only ask if user clicked on tab with mouse (so where there would be the other processor UI and unsaved changes 
                        // might be lost or act on other controls with the shortcuts or by accident)
                        var msgboxresult = await AskToApplyUnappliedChanges();
                        // On Cancel the tab change is undone. The undo is posted at ContextIdle so
                        // it runs after the tab control has finished its own selection change,
                        // which would otherwise overwrite it.
                        if (msgboxresult == DialogResult.Cancel) {
                            // wenn messagebox cancel irgendwo geklickt muß zurück zur other viewcontrol
                            e.Handled = true;
                            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                ResetSelected();
                                tabDefault.IsSelected = false;
                                System.Windows.Controls.Primitives.Selector.SetIsSelected(tabControl, true);
                                tabFree.IsSelected = false;
                            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                            return;
                        }
                    }

                    // disable all teeth for this processor (for next control prepare to consider)
                    foreach (var tooth in ((DentalHelperLib.IProcessor)m_processor).ApplicableTeeth) {
                        // Clears the selection of every tooth this processor applies to, so the
                        // next control that is prepared starts with no teeth selected.
                        tooth.Selected = false;
                    }

                    foreach (var cc in m_processor.ApplicableConnectors) {
                        // An indeterminate checkbox (null) counts as checked, so thickness is
                        // shown.
                        cc.VisualizeConnectorThickness = checkBoxVisualizeThicknessFreeform.IsChecked ?? true;
                    }

                } else {

                    foreach (var cc in m_processor.ApplicableConnectors) {
                        cc.VisualizeConnectorThickness = checkBoxVisualizeThickness.IsChecked ?? true;
                    }
                }

                // Edit interfaces and sliders are refreshed for the tab that is now active. The
                // header tooltip is enabled only while the default tab is selected.
                UpdateEditInterfaces();

                UpdateSlidersFromConnectors();

                HeaderToolTipEnabled = tabDefault.IsSelected;

                ((Viewer)GetScene()).EnforceDrawNow();
            } catch (UserBreakException) {
            }
        }

        /// <summary>
        /// Returns null when nothing was asked: no processor, connector views open, or no unapplied
        /// changes. Otherwise it returns Ignore for "do not apply", OK after the shape was applied,
        /// and Cancel for cancel or a closed box.
        /// </summary>
        public async Task<DialogResult?> AskToApplyUnappliedChanges()
        {
            if (m_processor == null || _connectorViews != null)
                return null;

            // The auto-apply timer is stopped first so it cannot apply the changes while the box
            // is open.
            AutoApplyDispatcherTimerStopIfNotRequiredAnyMore(true);
            if (AreThereUnappliedChanges()) {
                List<MultiMessageBoxItemData> items = new List<MultiMessageBoxItemData>();
                MultiMessageBoxItemData item1 = new MultiMessageBoxItemData(ConfigBase.Translation["Ok"], ConfigBase.Translation["DentalProcessors.ConnectorProcessor.ShapeChangeNotApplied.DoNotApply"], (ImageSource)ConfigBase.Icon["AcceptIcon"]);
                items.Add(item1);
                MultiMessageBoxItemData item2 = new MultiMessageBoxItemData(ConfigBase.Translation["DentalProcessors.ConnectorProcessor.AutomaticallyApplyChanges"], ConfigBase.Translation["DentalProcessors.ConnectorProcessor.ShapeChangeNotApplied.AutomaticallyApplyChanges"], (ImageSource)ConfigBase.Icon["DentalProcessors.ConnectorProcessor.ShapeChangeNotApplied.AutomaticallyApplyChanges"]);
                items.Add(item2);
                MultiMessageBoxItemData item3 = new MultiMessageBoxItemData(ConfigBase.Translation["Cancel"], ConfigBase.Translation["DentalProcessors.ConnectorProcessor.ShapeChangeNotApplied.Cancel"], (ImageSource)ConfigBase.Icon["Cancel.Icon"]);
                items.Add(item3);

                int result = MultiMessageBox.Show(ConfigBase.Translation["DentalProcessors.ConnectorProcessor.ShapeChangeNotApplied.Title"], ConfigBase.Translation["DentalProcessors.ConnectorProcessor.ShapeChangeNotApplied"], null, items);
                if (result == 0) {
                    // Do not apply
                    UpdateSlidersFromConnectors();
                    SaveCurrentControlState();
                    return DialogResult.Ignore;
                } else if (result == 1) {
                    // Apply now Button was clicked
                    await (applyConnectorShape());
                    return DialogResult.OK;
                } else if (result < 0 || result >= 2) {
                    // Cancel or closed
                    return DialogResult.Cancel;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true when the control may close. It returns false when the user chose apply or
        /// cancel, when the bridge check fixed values, or when the check rejected the close.
        /// </summary>
        async Task<bool> CloseControlActionAsync()
        {
            if (m_processor == null) {
                return true;
            }

            AutoApplyDispatcherTimerStopIfNotRequiredAnyMore(true);

            var msgboxresult = await AskToApplyUnappliedChanges();
            // A null result (nothing to ask) is treated like Ignore. OK and Cancel both keep the
            // control open.
            if ((msgboxresult ?? DialogResult.Ignore) != DialogResult.Ignore) {
                return false;
            }

            // no need to warn the user that changes might not be applied yet
            // close view here
            CloseConnectorViews();

            int result = checkForInvalidBridgeLengthAndSizeAndUnitAndShowError();

            // Result 1 means the values were corrected, so constraints are enabled again and
            // enforced, and the user sees the result before closing again.
            if (result == 1) {
                // value was fixed in enforce if autoset or in checkForInvalidBridgeLengthAndSizeAndUnitAndShowError
                DisableConnectorConstraints = false;

                EnforceConnectorConstructionParameterMinimum();
                await UpdateConnectorsAndEnforceConstraints();
                CheckIfEnforceWasSuccesfull();
                return false;
            } else {
                if (result == 2) {
                    // invalid - close canceled
                    return false;
                }
            }

            // From here on the close goes ahead; any result other than 1 or 2 reaches this point.
            m_closing = true;

            Cleanup();

            // For each deleted connector, the mesial link is turned off on the tooth that owns it.
            // If Key is the mesial neighbor of Value, the link belongs to Value, otherwise to Key.
            // Pairs with a null side are skipped.
            foreach (var kvp in m_processor.deletedConnectors) {
                if (kvp.Key != null && kvp.Value != null) {
                    // don't disable ConnectToMesialNeighbor if Key (ToothNumberForCopy) is MesialNeighbor of Value (ToothNumberTo)
                    if (ReferenceEquals(kvp.Key, kvp.Value.MesialNeighbor)) {
                        kvp.Value.ConnectToMesialNeighbor = false;
                    } else {
                        kvp.Key.ConnectToMesialNeighbor = false;
                    }
                }
            }

            return true;
        }

        public async Task ReattachExistingProcessor(DentalHelperLib.IProcessor processor)
        {
            // PrepareReattach runs before the type check, so it also runs for a processor that is
            // then rejected.
            PrepareReattach(processor);

            // set processor and prepare
            ConnectorProcessor copiedProcessor = processor as ConnectorProcessor;
            if (copiedProcessor == null) {
                throw new Exception("ReattachExistingProcessor needs ConnectorProcessor!");
            }


            // The processor must be set before PrepareControlAction, which prepares the control
            // for m_processor.
            m_processor = copiedProcessor;

            await PrepareControlAction();
        }

        async void HandlebuttonApplyConnectorShape_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled apply ends with UserBreakException, which is ignored here.
            try {
                await applyConnectorShape();
            } catch (UserBreakException) { }
        }

        async Task applyConnectorShapeFromSettingsChange()
        {
            if (m_processor == null) {
                return;
            }

            bool resetCenterPositions = false;
            bool keepInteractiveControlWithCancel = false;
            // Center positions are reset, with interactive control kept on cancel, only when
            // auto-apply is allowed on the default tab, the placement expander is visible and
            // expanded with its reset button visible, and the auto-reset checkbox is checked.
            if (AllowAutoApplyOnAnyInputChangeSliderChange && m_processor != null && tabDefault.IsSelected && m_isPrepared
                && expanderInitialPlacement.Visibility == Visibility.Visible && expanderInitialPlacement.IsExpanded
                && buttonConnectorResetPlacementButton.Visibility == Visibility.Visible) {
                if (autoApplyConnectorResetPlacementButton.IsChecked ?? false) {
                    resetCenterPositions = true;
                    keepInteractiveControlWithCancel = true;
                }
            }

            // A pending store of the bottom scan-distance slider is flushed into the construction
            // parameters first, so the apply uses that value.
            if (_sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParamsPending) {
                sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParams(false);
                _sliderConnectorMinimumDistanceToScanDataOnBottomStoreValuesToConstructionParamsPending = false;
            }

            await applyConnectorShape(resetCenterPositions, keepInteractiveControlWithCancel);
        }

        async Task applyConnectorShape(bool resetCenterPositions = false, bool keepInteractiveControlWithCancel = false)
        {
            if (m_processor == null) {
                return;
            }

            // Each call takes a new number. For example, if the counter is 4, this call becomes 5.
            // If another call starts while this one awaits, the counter moves to 6 and that call
            // replaces the last task, so this call skips the cleanup at the end.
            m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber++;
            int callNumber = m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber;

            // A draw-suppress lock is taken only when an earlier apply task is still recorded. A
            // null resource in using is allowed and simply not disposed.
            using (var drawLock = _applyConnectorShapeLastTask != null ? ((Viewer)GetScene()).GetSuppressDrawLock() : null) {
                // Cancels the previous apply. The processor is checked again afterwards because it
                // may have been cleared.
                cancelApplyConnectorShape(true);
                if (m_processor == null) {
                    return;
                }

                // A pending cancellation request is consumed here, and its UserBreakException
                // caught, so this new call is not aborted by it.
                if (AsyncAwaitHelper.CancellationPending) {
                    try {
                        AsyncAwaitHelper.CheckCancellationPending();
                    } catch (UserBreakException) {
                    }
                }

                // The cancel step is synchronous, so no other call can have taken a new number in
                // between. A mismatch triggers an assert and the apply is skipped.
                if (callNumber != m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber) {
                    Trace.Assert(false, "applyConnectorShape call number changed after cancelApplyConnectorShape. That is not expected/allowed at the moment (but would be possible in future if cancelApplyConnectorShape would also be async");
                    return;
                }

                Task task = applyConnectorShapeInternalDoNotCallDirectly(callNumber, resetCenterPositions, keepInteractiveControlWithCancel);
                _applyConnectorShapeLastTask = task;
                await task;

                // Only the call whose task is still the last one clears it and releases a leftover
                // backup synchronizer. Breaking into an attached debugger marks that leftover as
                // unexpected.
                if (_applyConnectorShapeLastTask != null && ReferenceEquals(_applyConnectorShapeLastTask, task)) {
                    _applyConnectorShapeLastTask = null;
                    if (m_backupUpcomingChangesSynchronizer != null) {
                        if (Debugger.IsAttached) {
                            Debugger.Break();
                        }
                        m_backupUpcomingChangesSynchronizer.DisposeAndCleanup(false);
                        m_backupUpcomingChangesSynchronizer = null;
                    }
                } else {
                    Trace.Assert(_applyConnectorShapeLastTask == null || callNumber != m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber, "applyConnectorShape Task does not match while callNumber still matches");
                }
            }
        }
    }
}
