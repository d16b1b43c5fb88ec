/*
 * Applies the shape, size and profile settings of the connector panel to the connectors in scope,
 * then has the processor recalculate them while the UI waits asynchronously. A
 * BackupUpcomingChangesSynchronizer is created first, and the pending auto-apply request is
 * parked. Connector pairs that were deleted may then be recreated through one CalculateConnectors
 * call. Each connector then receives the panel values, and a second bulk CalculateConnectors
 * regenerates them all. Tooth-to-tooth errors and size warnings are then reported, cross-section
 * shape values are stored on the teeth, and the edit UI is refreshed. After each await, the call
 * number is compared with the control's counter, and a superseded run stops by throwing
 * UserBreakException; the finally block uses the resulting flags to decide what to dispose,
 * restore and re-enable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using DentalHelperLib;
using DentalProcessors;
using DentalData;

using DentalBaseDotNet;
using DentalNesting;

using DentalConfig;
using System.Windows.Input.StylusPlugIns;
using DentalGUIHelper;

namespace DentalProcessorControls
{
    public partial class ConnectorProcessorControl : IProcessorControl, IHotkeyHandler
    {
        /// <summary>
        /// The run is valid only while applyConnectorShapeCallNumber equals
        /// m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber; once they differ after an
        /// await, the run breaks. keepInteractiveControlWithCancel chooses between disabling all
        /// other controls and disabling only a fixed set during the bulk calculation.
        /// resetCenterPositions resets center points and clears the pull-down requery flags. The
        /// method does nothing without a processor.
        /// </summary>
        async Task applyConnectorShape(int applyConnectorShapeCallNumber, bool keepInteractiveControlWithCancel, bool resetCenterPositions)
        {
            // These two locals are used only when the selected profile's cross-section values are
            // copied onto the teeth near the end.
            BridgeConnectorShape s;
            Tooth con2;

            if (m_processor == null)
            {
                return;
            }

            // The scene is fetched once, before any await; when it is null, both forced redraws
            // are skipped.
            var scene = this.GetScene();
            // Maps each connector configured in this run to its IsToothToTooth value from before
            // the panel overwrote it, so failed or kept connectors can be rolled back.
            // Dictionary.Add throws on a duplicate key, so a connector must appear only once in
            // the applicable list.
            var restoredConnectors = new Dictionary<ConnectorPart, bool>();

            // try to build up upcoming bulk changeltojaw
            if (null == m_backupUpcomingChangesSynchronizer)
            {
                // A new synchronizer is built only when none exists; one kept alive by an outdated
                // run is reused here, so it covers the newer run as well.
                m_backupUpcomingChangesSynchronizer = new BackupUpcomingChangesSynchronizer(
                    ApplicableConnectorsOrCurrentlySelectedOnly.Cast<ToothPart>().ToList(), false, AsyncAwaitHelper.WatchDog, updatePuttyShell: true, jaw: this.GetJaw());
            }

            // upcomingChangesSucceeded is set only in the UserBreakException handler, and
            // vizCreatedAndSuccess only at the end of the try. Together they let the finally block
            // tell a full success, a break and any other error apart.
            bool upcomingChangesSucceeded = false;
            bool vizCreatedAndSuccess = false;
            // Remembers the pending auto-apply request and clears it while this run blocks
            // triggers. The error path, a cancel and a non-superseded break put it back, so no
            // request is lost.
            bool? wasAutoApplyRequiredAlready = m_AutoApplyDispatcherTimerToDo;
            // A null request stays null, so nothing is put back later for it; only true or false
            // is cleared to false.
            if (m_AutoApplyDispatcherTimerToDo != null)
            {
                this.m_AutoApplyDispatcherTimerToDo = false;
            }
            // Captured before the views drop their data. It is reselected in the finally block,
            // and when it is set, the question about user-modified connectors is skipped.
            ConnectorPart autoEditConnectorOnFinish = _connectorViews?.GetActiveConnector();
            // The hourglass spans both awaited calculations and the finally block.
            using (new HourGlassHolder())
            {
                try
                {
                    // With a cancel already pending at entry, an attached debugger stops here, and
                    // the UserBreakException from the check is swallowed, so the run still
                    // proceeds.
                    if (AsyncAwaitHelper.WatchDog.CancellationPending)
                    {
                        try
                        {
                            if (Debugger.IsAttached)
                            {
                                Debugger.Break();
                            }
                            AsyncAwaitHelper.CheckCancellationPending();
                        }
                        catch (UserBreakException)
                        {
                        }
                    }
                    // The synchronizer's undo-on-dispose behaviour is tied to the current
                    // watchdog, which may have been replaced since the synchronizer was created.
                    m_backupUpcomingChangesSynchronizer.UndoOnDisposeIfThisWatchDogWasCanceled = AsyncAwaitHelper.WatchDog;

                    // timer is disabled per default, since we will block any trigger until finished anyway
                    AutoApplyDispatcherTimerStopIfNotRequiredAnyMore(keepTimerRunningIfNotCompleted: true);

                    // Redraw and input are switched off and the view data is destroyed before
                    // anything changes. They are switched back on only in the Cancel path or in
                    // the finally branch that reselects the active connector.
                    if (null != _connectorViews)
                    {
                        _connectorViews.RedrawDisabled = true;
                        _connectorViews.DestroyConnectorData();
                        _connectorViews.IsEnabled = false;
                    }

                    // AllowErrors is 0 when delete mode is off, 1 when delete mode and the "no
                    // connectors for gingiva" box are both checked, and 2 when delete mode is on
                    // and that box is not checked. For example, with delete on and the box
                    // unchecked, every tooth in scope gets 2.
                    if (m_processor.VirtualGingivaPresent)
                    {
                        foreach (Tooth t in ApplicableTeethOrCurrentlySelectedOnly)
                        {
                            double noErrors = 0;
                            if (DeleteConnectorsChecked)
                            {
                                // if all connectors are gone allow errors
                                noErrors = chkNoConnectorsForGingiva.IsChecked == true ? 1 : 2;
                            }
                            t.SetConstructionParam(ConstructionParam.uid_shh_AllowErrors, noErrors);
                        }
                    }

                    // always clear if not wanted
                    if (!DeleteConnectorsChecked)
                    {
                        // Clears every stale delete mark on the connectors in scope whenever
                        // delete mode is off.
                        foreach (ConnectorPart c in ApplicableConnectorsOrCurrentlySelectedOnly)
                        {
                            if (c.ConnectorMarkedForDelete)
                            {
                                c.ConnectorMarkedForDelete = false;
                            }
                        }
                    }

                    // recreate for gingiva
                    var deletedPairs = m_processor.deletedConnectors.Where(x => CanMesialToothBeConnectedViaVirtualGingivaOnly(x.Key)).ToList();
                    // The empty branch keeps deleted pairs as they are in delete mode, unless
                    // there are gingiva-only pairs and the gingiva box is checked. Otherwise, any
                    // gingiva-only pair leads into the recreation path. For example, with delete
                    // off and one such pair, the path runs.
                    if (DeleteConnectorsChecked && !(deletedPairs.Count > 0 && chkNoConnectorsForGingiva.IsChecked == true))
                    {
                        // do not automatically clear in case user wants to undelete
                    }
                    else if (deletedPairs.Count > 0)
                    {
                        // only recreate when either eraser is off, or there are any virtual gingiva teeth.
                        // and save profile and such
                        var profileCurve = this.ProfileCurve.GetValueOrDefault();
                        // Both panel values are saved here and written back after recreation, so
                        // the recalculation in between cannot alter what the loop below applies.
                        var profileIsToothToTooth = this.ProfileIsToothToTooth;
                        // A separate list is used, so the removals from deletedConnectors further
                        // down do not touch the collection being looped over.
                        var pairExceptV = new List<KeyValuePair<Tooth, Tooth>>();
                        pairExceptV.AddRange(deletedPairs);

                        // Each tooth is added once, even when it appears in two pairs.
                        List<Tooth> toothtorecreate = new List<Tooth>();
                        foreach (var pair2 in pairExceptV)
                        {
                            // This check uses the processor's static method, not the control's own
                            // method used to filter the pairs. With delete mode off, every pair
                            // qualifies.
                            if (!DentalProcessors.ConnectorProcessor.CanMesialToothBeConnectedViaVirtualGingivaOnly(pair2.Key) || !DeleteConnectorsChecked)
                            {
                                if (!toothtorecreate.Contains(pair2.Key)) toothtorecreate.Add(pair2.Key);
                                if (!toothtorecreate.Contains(pair2.Value)) toothtorecreate.Add(pair2.Value);
                            }
                        }

                        if (toothtorecreate.Count > 0)
                        {
                            // Snapshot of the connectors that exist before recalculation;
                            // HashSet.Add returns true afterwards only for connectors created by
                            // it.
                            var existingParts = new HashSet<ConnectorPart>(m_processor.ApplicableConnectors);

                            // The flag is reset after the await and in both catch handlers,
                            // because a break can skip the reset that follows the using block.
                            this.updatingMultithreaded = true;
                            using (new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor)) // keep dms file in disc inact as in all other calls
                            {
                                // The apply button is given to the helper as the control to
                                // replace while this recalculation runs.
                                this.ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = buttonApply;
                                // The await returns control to the UI thread, so the window can
                                // close or a newer call can start; the checks that follow handle
                                // both cases.
                                await AsyncAwaitHelper.callFuncAsync(() =>
                                    this.m_processor.CalculateConnectors(Teeth: toothtorecreate, force: true)); // clear existing parts so we can find any new thats added
                            }
                            this.updatingMultithreaded = false;

                            if (m_closing)
                            {
                                throw new UserBreakException();
                            }
                            // For example, if this run was started with 3 and the counter now
                            // reads 4, the run breaks here and leaves the newer call to finish.
                            if (applyConnectorShapeCallNumber != this.m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber)
                            {
                                // abort rendering mouse up since a new mouse drag started
                                throw new UserBreakException();
                            }

                            // Only newly created connectors that touch a recreated tooth are
                            // prepared; connectors that existed before stay untouched.
                            bool somethingUpdated = false;
                            foreach (var d in m_processor.ApplicableConnectors)
                            {
                                if (d.Teeth.Any(y => toothtorecreate.Contains(y)))
                                {
                                    if (existingParts.Add(d))
                                    {
                                        somethingUpdated = true;
                                        this.PrepareConnector(d, "RecreateConnectors");
                                    }
                                }
                            }

                            // The synchronizer is rebuilt so that its part list includes the
                            // connectors that have just been created.
                            if (somethingUpdated && null != m_backupUpcomingChangesSynchronizer)
                            {
                                m_backupUpcomingChangesSynchronizer.Dispose();
                                m_backupUpcomingChangesSynchronizer = new BackupUpcomingChangesSynchronizer(
                                    ApplicableConnectorsOrCurrentlySelectedOnly.Cast<ToothPart>().ToList(), false, AsyncAwaitHelper.WatchDog, updatePuttyShell: true, jaw: this.GetJaw());
                            }
                        }

                        // restore connector shape and profile
                        foreach (var c in pairExceptV)
                        {
                            // A pair leaves deletedConnectors only when its teeth are neighbours
                            // in either direction and an existing construction now links them on
                            // that side.
                            if (c.Key.MesialNeighbor == c.Value && c.Key.ConnectedToMesialNeighborByExistingConstruction != null ||
                                c.Key.DistalNeighbor == c.Value && c.Key.ConnectedToDistalNeighborByExistingConstruction != null)
                            {
                                m_processor.deletedConnectors.Remove(c); // remove since since we are replacing it
                            }
                        }
                        // The values saved before recreation are written back to the panel.
                        this.ProfileCurve = profileCurve;
                        this.ProfileIsToothToTooth = profileIsToothToTooth;

                    }

                    // save connector shape
                    bool renderOnfinish = false;

                    // The question is asked only when there are no views or no active connector.
                    // It is asked once, for the first rendered user-modified connector, and break
                    // ends the search. Yes overrides user edits, No spares them, and Cancel undoes
                    // the UI changes and returns. That return still runs the finally block, which
                    // disposes the synchronizer.
                    if (_connectorViews == null || null == autoEditConnectorOnFinish)
                    {
                        foreach (var con1 in ApplicableConnectorsOrCurrentlySelectedOnly)
                        {
                            if (con1.TriangleCount > 0 && con1.ModifiedByUser)
                            {
                                MessageBoxResult result = SolverenMessageBox.Show(ConfigBase.Translation["ConnectorApplySettingsToUserModified"], ConfigBase.Translation["ConnectorProfiles"], MessageBoxButton.YesNoCancel);
                                if (result == MessageBoxResult.Cancel)
                                {
                                    if (wasAutoApplyRequiredAlready != null)
                                    {
                                        m_AutoApplyDispatcherTimerToDo = wasAutoApplyRequiredAlready;
                                    }
                                    AutoApplyDispatcherTimerStopIfNotRequiredAnyMore(true);
                                    if (null != _connectorViews)
                                    {
                                        _connectorViews.IsEnabled = true;
                                        _connectorViews.RedrawDisabled = false;
                                    }
                                    return;
                                }
                                else if (result == MessageBoxResult.Yes)
                                {
                                    renderOnfinish = true;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With an active connector in the views, user-modified connectors are
                        // overwritten without asking.
                        renderOnfinish = true;
                    }

                    // so we know which connectors we need to re-render
                    List<ConnectorPart> updateCons = new List<ConnectorPart>();

                    // A connector is configured when it is unmodified or has no triangles, or for
                    // any connector once overriding was chosen. Only connectors configured here
                    // are collected for re-rendering.
                    foreach (var con1 in ApplicableConnectorsOrCurrentlySelectedOnly)
                    {
                        if ((!con1.ModifiedByUser || con1.TriangleCount <= 0 || renderOnfinish)) // passive rendering? do not override modified or unrendered
                        {
                            if (resetCenterPositions)
                            {
                                con1.ResetCenterPoints(true);
                            }

                            // A connector already sized ByHeightAndWidth keeps that type.
                            // Otherwise, if neither radio button is checked, it falls back to
                            // ByHeightAndWidth. If one is checked, a byArea value other than false
                            // selects ByPositionAndArea and false selects
                            // ByPositionAndWidthAndHeight.
                            if (con1.ConnectorSizeType != ConnectorSizeType.ByHeightAndWidth &&
                                byArea.IsChecked != true && byHeightWidth.IsChecked != true)
                            {
                                con1.ConnectorSizeType = ConnectorSizeType.ByHeightAndWidth;
                            }
                            else if(con1.ConnectorSizeType != ConnectorSizeType.ByHeightAndWidth)
                            {
                                con1.ConnectorSizeType = byArea.IsChecked != false ? ConnectorSizeType.ByPositionAndArea : ConnectorSizeType.ByPositionAndWidthAndHeight;
                            }

                            // ByHeightAndWidth takes the area and the width and height,
                            // ByPositionAndArea takes only the area, and
                            // ByPositionAndWidthAndHeight takes only the width and height. A null
                            // slider leaves the connector's value as it is.
                            if (con1.ConnectorSizeType == ConnectorSizeType.ByHeightAndWidth || con1.ConnectorSizeType == ConnectorSizeType.ByPositionAndArea)
                            {
                                if (AreaSlider.Value != null)
                                {
                                    con1.ConnectorArea = AreaSlider.Value.GetValueOrDefault();
                                }
                            }
                            
                            if (con1.ConnectorSizeType == ConnectorSizeType.ByHeightAndWidth || con1.ConnectorSizeType == ConnectorSizeType.ByPositionAndWidthAndHeight)
                            {
                                if (sliderWidth.Value != null)
                                {
                                    con1.ConnectorWidth = sliderWidth.Value.GetValueOrDefault();
                                }
                                if (sliderHeight.Value != null)
                                {
                                    con1.ConnectorHeight = sliderHeight.Value.GetValueOrDefault();
                                }
                            }

                            // The prior mode is recorded before the panel can change it.
                            restoredConnectors.Add(con1, con1.IsToothToTooth);

                            // A null panel value leaves the connector in its current mode.
                            if (this._isToothToTooth != null)
                            {
                                con1.IsToothToTooth = ProfileIsToothToTooth;
                                UpdateRenderWith(con1);
                            }

                            // we are at auto connector or bridge connectors and we want to obey user constraints in Tooth To Tooth
                            if (con1.IsToothToTooth && this.ToothToToothObeyUserConstraints != null)
                            {
                                // When the application setting makes size and arc length a hard
                                // block, constraints are always enabled, whatever the checkbox
                                // shows.
                                con1.EnableToothToToothUserConstraints = DentalData.Config.ApplicationSettings.BridgeConnectorSizeAndArcLengthIsHardBlock ? true : this.ToothToToothObeyUserConstraints.GetValueOrDefault();
                            }

                            // GetValueOrDefault(true) treats a null panel value as tooth-to-tooth,
                            // so the profile curve is applied only when the panel says explicitly
                            // false.
                            if (null != ProfileCurve && ! this._isToothToTooth.GetValueOrDefault(true))
                            {
                                con1.ProfileCurve = ProfileCurve.Value; // will render
                            }

                            // The belt offset and control points are reset on every configured
                            // connector, so the regeneration starts from the defaults.
                            con1.m_BeltCenterOffset = Vec3.Zero; // and reset
                            con1.ResetControlPoints();
                            updateCons.Add(con1);
                        }
                    }

                    // Constraints are enforced when either the application setting or the
                    // control's own flag asks for it.
                    if (DentalData.Config.ApplicationSettings.BridgeConnectorEnforceSizeConstraints || m_enforceConstraints)
                    {
                        EnforceConnectorConstraints();
                    }
                
                    // The material is also refreshed after the calculation, because regeneration
                    // can change the connectors again.
                    UpdateRenderMaterial(updateCons);

                    // Previous processor errors are reset, so what follows reflects only this bulk
                    // run.
                    m_processor.ProcessorExceptionReset();
                    
                    this.updatingMultithreaded = true;
                    using (new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor)) // keep dms file in disc inact as in all other calls
                    {
                        // Render copies are limited to parts that contain all the teeth in scope.
                        this.ProcessorAsyncSettings.RenderCopiesRestrictToPartsThatContainAllOfTheseTeeth = ApplicableTeethOrCurrentlySelectedOnly;

                        // Without interactive control, every other control is disabled. Otherwise
                        // only the undo/redo control, the free tab and the next/back panel are
                        // disabled, so cancelling stays possible.
                        if (!keepInteractiveControlWithCancel)
                        {
                            this.ProcessorAsyncSettings.DisableAllOtherWhenReplacingWithHelperControl = true;
                            this.ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = !this.tabFree.IsSelected ? buttonApply as Control : progressbarPlaceholder;
                            this.AsyncAwaitHelper.DisableTheseControlsWhileRunning = null;
                        }
                        else
                        {
                            this.ProcessorAsyncSettings.DisableAllOtherWhenReplacingWithHelperControl = false;
                            this.ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = !this.tabFree.IsSelected ? buttonApply as Control : progressbarPlaceholder;
                            this.AsyncAwaitHelper.DisableTheseControlsWhileRunning = new List<System.Windows.FrameworkElement> { undoRedoControl, tabFree, panelConnectorViewNextBack };
                        }
                        // Forces regeneration of all teeth in scope as one bulk process; this is
                        // the second await point of the run.
                        await AsyncAwaitHelper.callFuncAsync(() => this.m_processor.CalculateConnectors(Teeth: ApplicableTeethOrCurrentlySelectedOnly, ForceRegeneration: true, IsBulkProcess: true));
                    }
                    this.updatingMultithreaded = false;

                    if (m_closing)
                    {
                        throw new UserBreakException();
                    }
                    if (applyConnectorShapeCallNumber != this.m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber)
                    {
                        // abort rendering mouse up since a new mouse drag started
                        throw new UserBreakException();
                    }

                    // Only errors on connectors in this run's scope are handled; the intersection
                    // with connector parts is what allows the ConnectorPart loop below.
                    List<ToothPart> partswithError = m_processor.partsWithToothToToothError.Intersect(this.ApplicableConnectorsOrCurrentlySelectedOnly).ToList();
                    if (partswithError.Count > 0)
                    {
                        // op all conectors show be 100% correct and errors are reported
                        // set this so the user can modifiy the width in question
                        CrossSectionPanel.IsEnabled = true;

                        string faultyParts = "";
                        foreach (ConnectorPart con in partswithError)
                        {
                            faultyParts += "\n-" + con.Name;

                            bool prevToothToToothRestore = false;
                            // A connector missing from the map falls back to false through
                            // TryGetValue, which ends tooth-to-tooth for it.
                            restoredConnectors.TryGetValue(con, out prevToothToToothRestore);
                            con.IsToothToTooth = prevToothToToothRestore;
                            if (con.Tooth1 != null)
                            {
                                // The edit interface on the first tooth is resynchronised with the
                                // connector's restored mode.
                                if (con.Tooth1.GetPartByType(ToothPartType.RestorationConnectorInterface) is ConnectorEditInterface cc)
                                {
                                    cc.UpdateToConnector(false, false);
                                }
                            }
                            UpdateRenderWith(con);
                        }

                        // One notification lists every failed connector, each on its own line.
                        SolverenNotification.Show(ConfigBase.Translation["BrideConnectorToothToTooth.Error"] + faultyParts, "BrideConnectorToothToTooth.Error.Title", MessageBoxImage.Error, true);
                    }

                    // In delete mode, each tooth in scope that should connect to a mesial
                    // neighbour but has no mesial connector is recorded as a deleted pair.
                    if (DeleteConnectorsChecked)
                    {
                        foreach (var currT in ApplicableTeethOrCurrentlySelectedOnly)
                        {
                            if (currT.ConnectToMesialNeighbor && currT.MesialNeighbor != null && currT.MesialConnector == null)
                            {
                                // restore no connector recursivly
                                m_processor.deletedConnectors.Add(new KeyValuePair<Tooth, Tooth>(currT, currT.MesialNeighbor));
                            }
                        }

                        // update
                        m_processor.m_AddedConnectors = m_processor.m_AddedConnectors.Where(x => !this.ApplicableConnectorsOrCurrentlySelectedOnly.Contains(x)).ToList();

                        // Connectors still in scope whose teeth do not form a deleted pair, in
                        // either order, get their pre-run tooth-to-tooth mode back.
                        foreach (var d in restoredConnectors.Keys)
                        {
                            if (ApplicableConnectorsOrCurrentlySelectedOnly.Contains(d) && !m_processor.deletedConnectors.Any(x =>
                            {
                                if (x.Key == d.Tooth1 && x.Value == d.Tooth2 || x.Key == d.Tooth2 && x.Value == d.Tooth1)
                                {
                                    // restore after we found ec
                                    return true;
                                }
                                return false;
                            }))
                            {
                                // ignore when we now try to add a connector that was deleted from g dms above, since not yet finalized
                                d.IsToothToTooth = restoredConnectors[d];
                                UpdateRenderWith(d);
                            }
                        }
                    }


                    // in the rare case they are created, notifiy user that they conain invalid widths
                    string outOfRange = "";
                    // The ordering key is 0 for normal connectors, 2 for tooth-to-tooth errors and
                    // 10 for names starting with "v3b". Error connectors are skipped below, so in
                    // effect the "v3b" names come last in the warning.
                    IEnumerable<ConnectorPart> orderedCons;
                    try
                    {
                        orderedCons = updateCons.OrderBy(x => this.m_processor.partsWithToothToToothError.Contains(x) ? 2 : (x.Name.StartsWith("v3b") ? 10 : 0));
                    }
                    catch (ArgumentNullException)
                    {
                        orderedCons = updateCons;
                    }

                    foreach (var con in orderedCons)
                    {
                        // Lists tooth-to-tooth connectors flagged as bad that were not already
                        // reported as errors.
                        if (!this.m_processor.partsWithToothToToothError.Contains(con))
                        {
                            if (con.IsToothToTooth && con.IsBadConnector)
                            {
                                outOfRange += "\n-" + con.Name;
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(outOfRange))
                    {
                        // The freeform hint is shown when the constraints box is unchecked or the
                        // user may not change it; otherwise the hint suggests disabling the
                        // constraints checkbox.
                        string hint = chkToothToToothConstraints.IsChecked == false || ! DentalData.Config.ApplicationSettings.BridgeConnectorToothToToothObeyUserConstraintsCanBeChangedByUser
                        ? ConfigBase.Translation["BrideConnectorToothToTooth.HintFreeform"]
                        : (ConfigBase.Translation.StringFormat("BrideConnectorToothToTooth.HintDisableCheckbox", ConfigBase.Translation["BridgeConnectorToothToTooth.DisableConstraints"]));

                        SolverenNotification.Show(ConfigBase.Translation.StringFormat("BrideConnectorToothToTooth.SizeWarning", outOfRange, hint), "BrideConnectorToothToTooth.SizeWarning.Title", MessageBoxImage.Warning, true);
                    }

                    // When center points were reset, any pending pull-down requery on the updated
                    // connectors is dropped.
                    if (resetCenterPositions)
                    {
                        foreach (var c2a in updateCons)
                        {
                            if (c2a.PullDownToGingivaRequeryApplyOnNextUpdateCallEvenWhenMeshExists != null)
                            {
                                c2a.PullDownToGingivaRequeryApplyOnNextUpdateCallEvenWhenMeshExists = null;
                            }
                        }
                    }
                    // The selected profile's shape is written onto the first tooth of each
                    // non-tooth-to-tooth connector. A value is written only if the tooth already
                    // has a non-NaN parameter and the shape's own value is set and not NaN. The
                    // shape type is the exception: the always-store setting can bypass the tooth
                    // check, but the type must still be above zero.
                    if (this.SelectedCircularProfileWpf != null)
                    {
                        s = this.SelectedCircularProfileWpf.Tag as BridgeConnectorShape;
                        if (s != null)
                        {
                            foreach (var c2a in updateCons)
                            {
                                con2 = c2a.Tooth1;
                                if (!c2a.IsToothToTooth && con2 != null)
                                {
                                    if (!double.IsNaN(con2.GetConstructionParam(ConstructionParam.BridgeConnectorCrossSectionShapeType)) || DentalData.Config.ApplicationSettings.BridgeConnectorAlwaysStoreConnectorShapeType)
                                    {
                                        if (s.ShapeType != null && s.ShapeType > 0)
                                        {
                                            con2.SetConstructionParam(ConstructionParam.BridgeConnectorCrossSectionShapeType, s.ShapeType.Value);
                                        }
                                    }
                                    if (!double.IsNaN(con2.GetConstructionParam(ConstructionParam.BridgeConnectorCrossSectionCircularity)) && s.Circularity != null && !double.IsNaN(s.Circularity.Value))
                                    {
                                        con2.SetConstructionParam(ConstructionParam.BridgeConnectorCrossSectionCircularity, s.Circularity.Value);
                                    }
                                    if (!double.IsNaN(con2.GetConstructionParam(ConstructionParam.BridgeConnectorCrossSectionEllipticity)) && s.Ellipticity != null && !double.IsNaN(s.Ellipticity.Value))
                                    {
                                        con2.SetConstructionParam(ConstructionParam.BridgeConnectorCrossSectionEllipticity, s.Ellipticity.Value);
                                    }
                                    if (!double.IsNaN(con2.GetConstructionParam(ConstructionParam.BridgeConnectorCrossSectionExccentricityX)) && s.ExcentricX != null && !double.IsNaN(s.ExcentricX.Value))
                                    {
                                        con2.SetConstructionParam(ConstructionParam.BridgeConnectorCrossSectionExccentricityX, s.ExcentricX.Value);
                                    }
                                    if (!double.IsNaN(con2.GetConstructionParam(ConstructionParam.BridgeConnectorCrossSectionExccentricityY)) && s.ExcentricY != null && !double.IsNaN(s.ExcentricY.Value))
                                    {
                                        con2.SetConstructionParam(ConstructionParam.BridgeConnectorCrossSectionExccentricityY, s.ExcentricY.Value);
                                    }
                                }
                            }
                        }
                    }

                    // get back into edit mode
                    UpdateEditInterfaces(updateAll: true, preserveEditMode: this.ApplicableTeethOrCurrentlySelectedOnly);

                    // The material is refreshed again, now for the regenerated meshes.
                    UpdateRenderMaterial(updateCons);

                    // The sliders are read back from the connectors, so they show the values that
                    // result after constraints and regeneration.
                    UpdateSlidersFromConnectors();

                    UpdateAdvancedPlacementAndAutoApplyButtonStatus();

                    // Marks the control as applied, so acceptance is possible, and stores the
                    // panel state.
                    this.AcceptEnabled = true;
                    this.m_appliedchanges = true;

                    SaveCurrentControlState();

                    if (scene != null)
                    {
                        scene.EnforceDrawNow();
                    }

                    // Reached only when the whole try body ran without a break or an error.
                    vizCreatedAndSuccess = true;
                }
                catch (UserBreakException e)
                {
                    // This handler runs for a cancel, a close or a superseded run. When closing or
                    // without a processor, the synchronizer is discarded without restoring files
                    // and nulled, so the finally block skips it. The exception is then rethrown to
                    // the caller.
                    this.updatingMultithreaded = false;
                    upcomingChangesSucceeded = true;
                    if (m_closing || this.m_processor == null)
                    {
                        if (null != m_backupUpcomingChangesSynchronizer)
                        {
                            m_backupUpcomingChangesSynchronizer.DisposeAndCleanup(restoreFiles: false);
                            m_backupUpcomingChangesSynchronizer = null;
                        }
                    }

                    throw e;
                }
                catch (Exception e)
                {
                    // Any other error restores the parked auto-apply request, is reported and
                    // shown, and is not rethrown.
                    if (wasAutoApplyRequiredAlready != null)
                    {
                        m_AutoApplyDispatcherTimerToDo = wasAutoApplyRequiredAlready;
                    }
                    AutoApplyDispatcherTimerStopIfNotRequiredAnyMore(true);
                    this.updatingMultithreaded = false;
                    ErrorReporting.HandleException(e);
                    SolverenMessageBox.Show("Could not update all connectors: " + e);
                }
                finally
                {
                    bool lingeringAwaitFinalization = false;
                    // An outdated run is one that broke while a newer call had already taken the
                    // counter; in that case the finally block leaves shared state to the newer
                    // call.
                    if (applyConnectorShapeCallNumber != this.m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber && upcomingChangesSucceeded)
                    {
                        // next call went ahead and async finalization is outdated
                        lingeringAwaitFinalization = true;
                        Trace.WriteLine("ConnectorProcessorControl.applyConnectorShape lingering await finalization is cancled due to applyConnectorShapeCallNumber=" + applyConnectorShapeCallNumber + " not equal to applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber=" + this.m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber + " i.e. this is an outdated operation");
                    }

                    // A break that was not superseded gives the parked auto-apply request back.
                    if (upcomingChangesSucceeded && !lingeringAwaitFinalization && wasAutoApplyRequiredAlready != null)
                    {
                        m_AutoApplyDispatcherTimerToDo = wasAutoApplyRequiredAlready;
                    }

                    if (null != m_backupUpcomingChangesSynchronizer)
                    {
                        // In an outdated run, the synchronizer is left in the field, where the
                        // newer call picks it up instead of creating one.
                        if (!lingeringAwaitFinalization)
                        {
                            m_backupUpcomingChangesSynchronizer.Dispose();
                            m_backupUpcomingChangesSynchronizer = null;
                        }
                        else
                        {
                            Trace.WriteLine("ConnectorProcessorControl.applyConnectorShape keeps m_backupUpcomingChangesSynchronizer alive due to lingering await finalization is cancled due to applyConnectorShapeCallNumber=" + applyConnectorShapeCallNumber + " not equal to applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber=" + this.m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber + " i.e. this is an outdated operation");

                        }
                    }

                    // The active connector is reselected only after a successful run that was not
                    // a break. If the connector was disposed meanwhile, the view stays disabled
                    // instead. Apart from a cancel, redraw is re-enabled only in this branch.
                    if (null != _connectorViews && !upcomingChangesSucceeded && vizCreatedAndSuccess && !lingeringAwaitFinalization && null != autoEditConnectorOnFinish)
                    {
                        // A disposed connector cannot be reselected, so the views are kept
                        // disabled instead.
                        if (autoEditConnectorOnFinish.IsDisposedViewerObject)
                        {
                            _connectorViews.IsEnabled = false;
                        }
                        else
                        {
                            _connectorViews.SetActiveConnector(autoEditConnectorOnFinish, true);
                        }
                        _connectorViews.RedrawDisabled = false;
                    }

                    // The undo/redo success handler runs only after a break that was not
                    // superseded, when the helper exists and did not reject.
                    if (upcomingChangesSucceeded && null != AsyncAwaitHelper && !AsyncAwaitHelper.Rejected && !lingeringAwaitFinalization)
                    {
                        UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(undoRedoControl.UndoRedoControlInformation, true);
                    }

                    // The timer check runs without keeping the timer running, but only after
                    // success or a non-superseded break; the error path already ran its own check.
                    if ((upcomingChangesSucceeded || vizCreatedAndSuccess) && !lingeringAwaitFinalization)
                    {
                        AutoApplyDispatcherTimerStopIfNotRequiredAnyMore(false);
                    }

                    // A final redraw runs on every path, including breaks and errors, whenever a
                    // scene was found.
                    if (null != scene)
                    {
                        scene.EnforceDrawNow();
                    }
                }
            }
        }
    }
}
