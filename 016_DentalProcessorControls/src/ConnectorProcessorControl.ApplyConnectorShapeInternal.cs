/*
 * Applies the dialog's current connector settings (size type, area, width and height,
 * tooth-to-tooth, profile curve, shape parameters) to the applicable connectors and has the
 * processor rebuild their geometry on an awaited background call. First it snapshots the pending
 * auto-apply request and opens an undo backup synchronizer. It then restores connectors that were
 * deleted earlier and asks once about user-modified connectors. Next it writes the settings into
 * each connector and recreates them, then reports tooth-to-tooth errors and size warnings and
 * refreshes the UI. After each await it compares its call number with the shared counter, and a
 * newer call or a closing control ends this run through UserBreakException. The finally block uses
 * that comparison to decide whether to dispose the synchronizer and restore the views.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
	public partial class ConnectorProcessorControl : IProcessorControl, IHotkeyHandler
	{
		/// <summary>
		/// applyConnectorShapeCallNumber is checked against the shared counter after every await.
		/// resetCenterPositions resets each connector's center points and later clears its
		/// pull-down requery flag. keepInteractiveControlWithCancel leaves the other controls
		/// enabled while the recreation runs, except the undo/redo control, the free tab and the
		/// next/back panel.
		/// </summary>
		private async Task applyConnectorShapeInternalDoNotCallDirectly(int applyConnectorShapeCallNumber, bool resetCenterPositions, bool keepInteractiveControlWithCancel = false)
		{
			if (m_processor == null)
				return;
			var scene = GetScene();

			// Holds each updated connector's IsToothToTooth value from before the profile
			// overwrites it. It is read back when a connector fails tooth-to-tooth and after
			// connectors are deleted.
			var dictToothToToothCons = new Dictionary<ConnectorPart, bool>();
			// A synchronizer is created only when none exists, so one kept alive by an outdated
			// run is reused here instead of being replaced.
			if(m_backupUpcomingChangesSynchronizer == null)
				m_backupUpcomingChangesSynchronizer = new BackupUpcomingChangesSynchronizer(ApplicableConnectorsOrCurrentlySelectedOnly.Cast<ToothPart>().ToList(), false, AsyncAwaitHelper.WatchDog, true, GetJaw());
			bool abortedMidExecution = false;
			bool applySucceeded = false;
			// Snapshot of the pending auto-apply request, cleared for the run. It is restored
			// after an error, a cancel, or an abort that is not outdated.
			var settingAutoApplyDialogEnabledDuringApplyCausedCalled = m_AutoApplyDispatcherTimerToDo;
			// The snapshot is taken first; clearing to false rather than null happens only when a
			// request is actually pending.
			if (m_AutoApplyDispatcherTimerToDo is not null)
				m_AutoApplyDispatcherTimerToDo = false;
			// The active connector is read before DestroyConnectorData runs, so the finally block
			// can reactivate the same object.
			ConnectorPart activeConnector = _connectorViews?.GetActiveConnector();
			using (new HourGlassHolder())
			{
				try
				{
					// When a cancellation is already pending on entry, the debugger breaks if
					// attached. The UserBreakException thrown by CheckCancellationPending is
					// caught and ignored here, so the apply continues.
					if (AsyncAwaitHelper.WatchDog.CancellationPending)
					{
						try
						{
							if (Debugger.IsAttached)
								Debugger.Break();
							AsyncAwaitHelper.CheckCancellationPending();
						}
						catch (UserBreakException)
						{
						}
					}

					// Makes the backup undo its changes on dispose if the current watchdog was
					// canceled.
					m_backupUpcomingChangesSynchronizer.UndoOnDisposeIfThisWatchDogWasCanceled = AsyncAwaitHelper.WatchDog;

					AutoApplyDispatcherTimerStopIfNotRequiredAnyMore(true);

					// Views stay disabled with redraw off until the finally block; only a
					// successful run with an active connector, or a cancel, turns redraw back on.
					if (_connectorViews != null)
					{
						_connectorViews.RedrawDisabled = true;
						_connectorViews.DestroyConnectorData();
						_connectorViews.IsEnabled = false;
					}

					// Sets the virtual gingiva use per tooth: 0 when deletion is off, 1 when
					// deleting with the no-gingiva box checked, and 2 when deleting with it
					// unchecked.
					if (m_processor.VirtualGingivaPresent)
						foreach (var t in ApplicableTeethOrCurrentlySelectedOnly)
						{
							double v = 0;
							if (DeleteConnectorsChecked)
								v = chkNoConnectorsForGingiva.IsChecked == true ? 1 : 2;
							t.SetConstructionParam(ConstructionParam.VirtualGingivaUse, v);
						}

					// Without deletion, any leftover delete marks on the applicable connectors are
					// cleared so they are rebuilt normally.
					if (DeleteConnectorsChecked == false)
					{
						foreach (var cp in ApplicableConnectorsOrCurrentlySelectedOnly)
							if (cp.ConnectorMarkedForDelete)
								cp.ConnectorMarkedForDelete = false;
					}

					// Only deleted pairs whose two teeth are both applicable are considered for
					// restoring.
					var restorePreviouslyDeletedCons = m_processor.deletedConnectors.Where(x => ApplicableTeethOrCurrentlySelectedOnly.Contains(x.Key) && ApplicableTeethOrCurrentlySelectedOnly.Contains(x.Value)).ToList();
					// Restoring happens when deletion is off, or when deleting with the no-gingiva
					// box checked; in both cases at least one candidate pair must exist.
					if (!DeleteConnectorsChecked || (restorePreviouslyDeletedCons.Count > 0 && chkNoConnectorsForGingiva.IsChecked == true))
						if (restorePreviouslyDeletedCons.Count > 0)
						{
							// The profile settings are saved here and written back after the
							// recreation and preparation below.
							var profile_orig = ProfileCurve.GetValueOrDefault();
							var ProfileIsToothToTooth_orig = ProfileIsToothToTooth;

							var restorePreviouslyDeletedCons2 = new List<KeyValuePair<Tooth, Tooth>>();
							restorePreviouslyDeletedCons2.AddRange(restorePreviouslyDeletedCons);
							List<Tooth> toothtorecreate;
							toothtorecreate = new List<Tooth>();
							foreach (var r in restorePreviouslyDeletedCons2)
							{
								// When deleting, a pair is skipped if its mesial tooth can be
								// connected through virtual gingiva alone; the teeth are collected
								// without duplicates.
								if (!ConnectorProcessor.CanMesialToothBeConnectedViaVirtualGingivaOnly(r.Key) || !DeleteConnectorsChecked)
								{
									if (!toothtorecreate.Contains(r.Key))
										toothtorecreate.Add(r.Key);
									if (!toothtorecreate.Contains(r.Value))
										toothtorecreate.Add(r.Value);
								}
							}

							if (toothtorecreate.Count > 0)
							{
								// Seeded with the connectors that existed before recreation.
								// HashSet.Add returns false for those, so only newly created
								// connectors are prepared.
								HashSet<ConnectorPart> alreadyrecreated = new HashSet<ConnectorPart>(m_processor.ApplicableConnectors);
								updatingMultithreaded = true;
								// The backup restores the processor's async settings on dispose,
								// so the helper-control replacement applies only to this call.
								using (new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
								{
									ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = buttonApply;
									await AsyncAwaitHelper.callFuncAsync(() => {
											m_processor.RecreateConnectors(ApplicableTeethOrCurrentlySelectedOnly.Intersect(toothtorecreate), true);
										}
									);
								}
								updatingMultithreaded = false;

								// A closing control or a newer apply call started during the await
								// ends this run.
								if (m_closing)
									throw new UserBreakException();
								if (applyConnectorShapeCallNumber != m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber) throw new UserBreakException();


								bool modifiedsmthg = false;
								foreach (var c in m_processor.ApplicableConnectors)
									if (c.Teeth.Any(t => toothtorecreate.Contains(t)))
										if (alreadyrecreated.Add(c))
										{
											modifiedsmthg = true;
											PrepareConnector(c, "RecreateConnectors");
										}
								// The backup is rebuilt so it also covers the connectors just
								// created.
								if (modifiedsmthg && m_backupUpcomingChangesSynchronizer != null)
								{
									m_backupUpcomingChangesSynchronizer.Dispose();
									m_backupUpcomingChangesSynchronizer = new BackupUpcomingChangesSynchronizer(ApplicableConnectorsOrCurrentlySelectedOnly.Cast<ToothPart>().ToList(), false, AsyncAwaitHelper.WatchDog, true, GetJaw());
								}
								alreadyrecreated = null;
							}
							// A pair leaves the deleted list once its two neighbors are joined by
							// an existing construction on either the mesial or the distal side.
							foreach (var r in restorePreviouslyDeletedCons2)
								if (r.Key.MesialNeighbor == r.Value && r.Key.ConnectedToMesialNeighborByExistingConstruction != null ||
									r.Key.DistalNeighbor == r.Value && r.Key.ConnectedToDistalNeighborByExistingConstruction != null)
									m_processor.deletedConnectors.Remove(r);
							ProfileCurve = profile_orig;
							ProfileIsToothToTooth = ProfileIsToothToTooth_orig;
							restorePreviouslyDeletedCons2 = null;
						}

					bool modifiedFileExistsOverwrite = false;
					// The prompt appears only without views or without an active connector, and
					// only for the first user-modified connector that has triangles. Yes
					// overwrites all such connectors and No skips them. Cancel restores the
					// auto-apply snapshot, re-enables the views and returns; the finally block
					// still runs and disposes the backup.
					if (_connectorViews == null || activeConnector == null)
					{
						foreach (var c in ApplicableConnectorsOrCurrentlySelectedOnly)
							if (c.TriangleCount > 0 && c.ModifiedByUser)
							{
								MessageBoxResult result = SolverenMessageBox.Show(ConfigBase.Translation["ConnectorApplySettingsToUserModified"], ConfigBase.Translation["ConnectorProfiles"], MessageBoxButton.YesNoCancel);
								if (result == MessageBoxResult.Cancel)
								{
									if (settingAutoApplyDialogEnabledDuringApplyCausedCalled != null)
										m_AutoApplyDispatcherTimerToDo = settingAutoApplyDialogEnabledDuringApplyCausedCalled;
									AutoApplyDispatcherTimerStopIfNotRequiredAnyMore(true);
									if (_connectorViews != null)
									{
										_connectorViews.IsEnabled = true;
										_connectorViews.RedrawDisabled = false;
									}
									return;
								}
								if (result == MessageBoxResult.Yes)
									modifiedFileExistsOverwrite = true;
								break;
							}
					}
					else
						modifiedFileExistsOverwrite = true;

					// collect connectors to update
					var updateCons = new List<ConnectorPart>();
					foreach (ConnectorPart cp in ApplicableConnectorsOrCurrentlySelectedOnly)
					{
						// A user-modified connector with a mesh is left untouched unless
						// overwriting was allowed.
						if (cp.ModifiedByUser && cp.TriangleCount > 0 && !modifiedFileExistsOverwrite)
							continue;

						if (resetCenterPositions)
							cp.ResetCenterPoints(true);

						// Fixed connectors keep their type. Others become Fixed when neither radio
						// button is checked, Area when byArea is checked, and HeightWidth
						// otherwise.
						if (cp.ConnectorSizeType != ConnectorSizeType.Fixed)
						{
							if (byArea.IsChecked != true && byHeightWidth.IsChecked != true)
								cp.ConnectorSizeType = ConnectorSizeType.Fixed;
							else
								cp.ConnectorSizeType = byArea.IsChecked.GetValueOrDefault(true)
									? ConnectorSizeType.Area
									: ConnectorSizeType.HeightWidth;
						}

						// Fixed connectors receive the area, width and height, while Area and
						// HeightWidth connectors receive only their own values. A slider whose
						// value is null leaves the connector's value unchanged.
						if (cp.ConnectorSizeType == ConnectorSizeType.Fixed ||
								cp.ConnectorSizeType == ConnectorSizeType.Area)
							if (AreaSlider.Value is not null)
								cp.ConnectorArea = AreaSlider.Value.GetValueOrDefault(0);
						if (
								cp.ConnectorSizeType == ConnectorSizeType.Fixed ||
								cp.ConnectorSizeType == ConnectorSizeType.HeightWidth)
						{
							if (sliderWidth.Value is not null)
								cp.ConnectorWidth = sliderWidth.Value.GetValueOrDefault(0);
							if (sliderHeight.Value is not null)
								cp.ConnectorHeight = sliderHeight.Value.GetValueOrDefault(0);
						}

						// Dictionary.Add throws on a repeated connector, and that exception would
						// reach the general catch.
						dictToothToToothCons.Add(cp, cp.IsToothToTooth);

						// The profile's tooth-to-tooth value is applied only when the dialog holds
						// one.
						if (_isToothToTooth is not null)
						{
							cp.IsToothToTooth = ProfileIsToothToTooth;
							OnToothToToothChanged(cp);
						}

						// When the hard-block setting is on, user constraints are forced on
						// regardless of the checkbox.
						if (cp.IsToothToTooth)
							if (ToothToToothObeyUserConstraints.HasValue)
								cp.EnableToothToToothUserConstraints = DentalData.Config.ApplicationSettings.BridgeConnectorSizeAndArcLengthIsHardBlock ? true : ToothToToothObeyUserConstraints.GetValueOrDefault(false);

						// A null _isToothToTooth counts as true here, so the profile curve is
						// applied only when it is explicitly false.
						if (ProfileCurve.HasValue && _isToothToTooth.GetValueOrDefault(true) == false)
							cp.ProfileCurve = ProfileCurve.Value;
						// The belt offset and control points are cleared so the recreation starts
						// from a computed shape rather than earlier edits.
						cp.m_BeltCenterOffset = Vec3.Zero;
						cp.ResetControlPoints();

						updateCons.Add(cp);
					}

					// Constraints are enforced only after every connector has its new sizes.
					if (DentalData.Config.ApplicationSettings.BridgeConnectorEnforceSizeConstraints || m_enforceConstraints)
						EnforceConnectorConstraints();

					UpdateRenderMaterial(updateCons);

					// Clears the processor's exception state before the recreation.
					m_processor.ProcessorExceptionReset();

					updatingMultithreaded = true;
					using (new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
					{
						// Without interactive control, every other control is disabled; with it,
						// only the listed controls are. On the free tab, the progress placeholder
						// stands in for the apply button.
						ProcessorAsyncSettings.RenderCopiesRestrictToPartsThatContainAllOfTheseTeeth = ApplicableTeethOrCurrentlySelectedOnly;
						if (keepInteractiveControlWithCancel == false)
						{
							ProcessorAsyncSettings.DisableAllOtherWhenReplacingWithHelperControl = true;
							ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = tabFree.IsSelected ? progressbarPlaceholder : buttonApply;
							AsyncAwaitHelper.DisableTheseControlsWhileRunning = null;
						}
						else
						{
							ProcessorAsyncSettings.DisableAllOtherWhenReplacingWithHelperControl = false;
							ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = tabFree.IsSelected ? progressbarPlaceholder : buttonApply;
							AsyncAwaitHelper.DisableTheseControlsWhileRunning = new() { undoRedoControl, tabFree, panelConnectorViewNextBack };
						}

						await AsyncAwaitHelper.callFuncAsync(() => {
								m_processor.RecreateConnectors(ApplicableTeethOrCurrentlySelectedOnly, false);
							}
						);
					}
					updatingMultithreaded = false;

					if (m_closing)
						throw new UserBreakException();
					// The same staleness check follows the main recreation await.
					if (applyConnectorShapeCallNumber != m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber) throw new UserBreakException();

					// Connectors that failed tooth-to-tooth are reverted to their value from
					// before the apply (false if none was recorded), their edit interface is
					// refreshed, and their names are listed in one error notification.
					var invalidtp = m_processor.partsWithToothToToothError.Intersect(ApplicableConnectorsOrCurrentlySelectedOnly).ToList();
					if (invalidtp.Count > 0)
					{
						CrossSectionPanel.IsEnabled = true;

						string s = "";
						foreach (ConnectorPart cp in invalidtp)
						{
							s += "\n-" + cp.Name;

							cp.IsToothToTooth = dictToothToToothCons.TryGetValue(cp, out var val) ? val : false;
							if (cp.Tooth1 is not null)
								(cp.Tooth1.GetPartByType(ToothPartType.Connector) as ConnectorEditInterface)?.UpdateToConnector(false, false);
							OnToothToToothChanged(cp);
						}
						SolverenNotification.Show($"{ConfigBase.Translation["BrideConnectorToothToTooth.Error"]}{s}", "BrideConnectorToothToTooth.Error.Title", MessageBoxImage.Error, true);
					}

					// A tooth's mesial pair is recorded as deleted when the tooth should connect
					// to an existing mesial neighbor but its connector is missing or marked for
					// delete. Added connectors left without teeth are dropped. Applicable
					// connectors whose teeth are not in a deleted pair get their earlier
					// tooth-to-tooth value back.
					if (DeleteConnectorsChecked)
					{
						foreach (Tooth t in ApplicableTeethOrCurrentlySelectedOnly)
						{
							var c = t.MesialConnector as ConnectorPart;
							if (t.ConnectToMesialNeighbor && t.MesialNeighbor is not null)
								if (c is null || c.ConnectorMarkedForDelete == true)
									m_processor.deletedConnectors.Add(new KeyValuePair<Tooth, Tooth>(t, t.MesialNeighbor));
						}
						m_processor.m_AddedConnectors = m_processor.m_AddedConnectors.Where(tp => tp.Teeth.Count > 0).ToList<ToothPart>();

						foreach(var cp in dictToothToToothCons.Keys)
							if (ApplicableConnectorsOrCurrentlySelectedOnly.Contains(cp))
								if(!m_processor.deletedConnectors.Any(kvp => (kvp.Key == cp.Tooth1 || kvp.Key == cp.Tooth2) && (kvp.Value == cp.Tooth1 || kvp.Value == cp.Tooth2)))
								{
									cp.IsToothToTooth = dictToothToToothCons[cp];
									OnToothToToothChanged(cp);
								}
					}

					string invalidTPs = "";
					IEnumerable<ConnectorPart> sortedCons;
					try
					{
						// Sorting by extended tooth number gives the warning list a stable order;
						// a connector without a first tooth makes the sort throw, and the unsorted
						// list is used instead.
						sortedCons = updateCons.OrderBy(cp => ToothSorter.TOOTH_NUMBER_TO_EXTENDED(cp.Tooth1.ToothNumber)).ToList();
					}
					catch (Exception sortExc) when (sortExc is ArgumentNullException || sortExc is NullReferenceException)
					{
						sortedCons = updateCons;
					}
					// Only bad tooth-to-tooth connectors not already reported as errors are
					// listed.
					foreach (var cp in sortedCons)
						if (!m_processor.partsWithToothToToothError.Contains(cp) && cp.IsToothToTooth && cp.IsBadConnector)
							invalidTPs += "\n-" + cp.Name;
					if (!string.IsNullOrWhiteSpace(invalidTPs))
					{
						// The hint suggests unchecking the constraints box only when it is checked
						// (or unset) and the user may change it; otherwise it points to freeform
						// editing.
						bool useDisable = (chkToothToToothConstraints.IsChecked ?? true) && DentalData.Config.ApplicationSettings.BridgeConnectorToothToToothObeyUserConstraintsCanBeChangedByUser;
						var reminder = useDisable ? ConfigBase.Translation.StringFormat("BrideConnectorToothToTooth.HintDisableCheckbox", ConfigBase.Translation["BridgeConnectorToothToTooth.DisableConstraints"]) : ConfigBase.Translation["BrideConnectorToothToTooth.HintFreeform"];
						SolverenNotification.Show(ConfigBase.Translation.StringFormat("BrideConnectorToothToTooth.SizeWarning", invalidTPs, reminder), "BrideConnectorToothToTooth.SizeWarning.Title", MessageBoxImage.Warning, true);
					}

					// After a center reset, a pending pull-down requery is cleared so it does not
					// fire on the next update.
					if (resetCenterPositions)
						foreach (ConnectorPart cp in updateCons)
							if (cp.PullDownToGingivaRequeryApplyOnNextUpdateCallEvenWhenMeshExists.HasValue)
								cp.PullDownToGingivaRequeryApplyOnNextUpdateCallEvenWhenMeshExists = null;

					// The selected shape is written to the first tooth of each non-tooth-to-tooth
					// connector. Each parameter is written only when already set on the tooth (not
					// NaN) and the shape's value is present and not NaN. The shape type is also
					// written when the always-store setting is on, but only when it is greater
					// than zero.
					if (SelectedCircularProfileWpf is FrameworkElement fe && fe.Tag is BridgeConnectorShape bcs)
						foreach(var cp in updateCons)
						{
							var t = cp.Tooth1;
							if (!cp.IsToothToTooth && t is not null)
							{
								if (!double.IsNaN(t.GetConstructionParam(ConstructionParam.BridgeConnectorShapeType)) || DentalData.Config.ApplicationSettings.BridgeConnectorAlwaysStoreConnectorShapeType)
									if (bcs.ShapeType.HasValue && bcs.ShapeType.Value > 0)
										t.SetConstructionParam(ConstructionParam.BridgeConnectorShapeType, bcs.ShapeType.Value);
								if (!double.IsNaN(t.GetConstructionParam(ConstructionParam.BridgeConnectorCircularity)) && bcs.Circularity.HasValue && !double.IsNaN(bcs.Circularity.Value))
									t.SetConstructionParam(ConstructionParam.BridgeConnectorCircularity, bcs.Circularity.Value);
								if (!double.IsNaN(t.GetConstructionParam(ConstructionParam.BridgeConnectorElliticity)) && bcs.Ellipticity.HasValue && !double.IsNaN(bcs.Ellipticity.Value))
									t.SetConstructionParam(ConstructionParam.BridgeConnectorElliticity, bcs.Ellipticity.Value);
								if (!double.IsNaN(t.GetConstructionParam(ConstructionParam.BridgeConnectorExcentricX)) && bcs.ExcentricX.HasValue && !double.IsNaN(bcs.ExcentricX.Value))
									t.SetConstructionParam(ConstructionParam.BridgeConnectorExcentricX, bcs.ExcentricX.Value);
								if (!double.IsNaN(t.GetConstructionParam(ConstructionParam.BridgeConnectorExcentricY)) && bcs.ExcentricY.HasValue && !double.IsNaN(bcs.ExcentricY.Value))
									t.SetConstructionParam(ConstructionParam.BridgeConnectorExcentricY, bcs.ExcentricY.Value);
							}
						}

					// Edit interfaces, materials, sliders and button states are refreshed from the
					// rebuilt connectors.
					UpdateEditInterfaces(true, ApplicableTeethOrCurrentlySelectedOnly);
					UpdateRenderMaterial(updateCons);
					UpdateSlidersFromConnectors(false);
					UpdateAdvancedPlacementAndAutoApplyButtonStatus();

					AcceptEnabled = true;
					m_appliedchanges = true;
					SaveCurrentControlState(); // update once after everything succeeded ...

					scene?.EnforceDrawNow();

					applySucceeded = true;
				}
				catch (UserBreakException)
				{
					// The abort is rethrown to the caller. The backup is cleaned up here only when
					// the control is closing or the processor is gone, and otherwise the finally
					// block decides.
					updatingMultithreaded = false;
					abortedMidExecution = true;

					if ((m_closing || m_processor == null) && m_backupUpcomingChangesSynchronizer != null)
					{
						m_backupUpcomingChangesSynchronizer.DisposeAndCleanup();
						m_backupUpcomingChangesSynchronizer = null;
					}
					throw;
				}
				catch (Exception exc)
				{
					// Other failures are reported and swallowed. The auto-apply snapshot is
					// restored, and because abortedMidExecution stays false, no undo reset
					// follows.
					if (settingAutoApplyDialogEnabledDuringApplyCausedCalled != null)
						m_AutoApplyDispatcherTimerToDo = settingAutoApplyDialogEnabledDuringApplyCausedCalled;
					AutoApplyDispatcherTimerStopIfNotRequiredAnyMore(true);

					updatingMultithreaded = false;

					ErrorReporting.HandleException(exc);

					SolverenMessageBox.Show("Could not update all connectors: " + exc);
				}
				finally
				{
					// A run is outdated only if it was aborted and a newer call has changed the
					// counter; the non-short-circuit & evaluates both sides.
					bool isOutdatedOperation = (applyConnectorShapeCallNumber != m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber) & abortedMidExecution;
					if (isOutdatedOperation)
						System.Diagnostics.Trace.WriteLine($"{typeof(ConnectorProcessorControl).Name}.applyConnectorShape lingering await finalization is cancled due to applyConnectorShapeCallNumber={applyConnectorShapeCallNumber} not equal to applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber={m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber} i.e. this is an outdated operation");

					if (abortedMidExecution && !isOutdatedOperation && settingAutoApplyDialogEnabledDuringApplyCausedCalled != null)
						m_AutoApplyDispatcherTimerToDo = settingAutoApplyDialogEnabledDuringApplyCausedCalled;

					// An outdated run keeps the backup alive for the newer call, which reuses it
					// instead of creating one.
					if (m_backupUpcomingChangesSynchronizer != null)
					{
						if (!isOutdatedOperation)
						{
							m_backupUpcomingChangesSynchronizer.Dispose();
							m_backupUpcomingChangesSynchronizer = null;
						}
						else
							System.Diagnostics.Trace.WriteLine($"{typeof(ConnectorProcessorControl).Name}.applyConnectorShape keeps m_backupUpcomingChangesSynchronizer alive due to lingering await finalization is cancled due to applyConnectorShapeCallNumber={applyConnectorShapeCallNumber} not equal to applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber={m_applyConnectorShapeInternalDoNotCallDirectlyNextCallNumber} i.e. this is an outdated operation");
					}

					// Views come back only after a full success with an active connector. A
					// disposed active connector leaves them disabled, and every other path keeps
					// redraw off, except the cancel path above.
					if (_connectorViews != null && abortedMidExecution == false && isOutdatedOperation == false && applySucceeded && activeConnector is not null)
					{
						if (activeConnector.IsDisposedViewerObject)
							_connectorViews.IsEnabled = false;
						else
							_connectorViews.SetActiveConnector(activeConnector, true);
						_connectorViews.RedrawDisabled = false;
					}
					// A non-outdated abort that was not rejected resets the model to the last undo
					// state.
					if (abortedMidExecution)
					{
						if (AsyncAwaitHelper != null && AsyncAwaitHelper.Rejected == false && isOutdatedOperation == false)
							UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(undoRedoControl.UndoRedoControlInformation, true); // reset to last undo state
					}
					// Stopping the auto-apply timer is left to a newer call when this run is
					// outdated, and is skipped after a swallowed error.
					if (abortedMidExecution || applySucceeded)
						if (isOutdatedOperation == false)
							AutoApplyDispatcherTimerStopIfNotRequiredAnyMore(false);

					scene?.EnforceDrawNow();
					RaisePropertyChanged(nameof(ConnectorProcessorControl.VisualizeThicknessPossible));
				}
			}
		}
	}
}
