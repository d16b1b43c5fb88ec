/*
 * Runs processor operations from button clicks and from two approximal adaptation routines, each
 * wrapped in disposable scopes from BackupUpcomingChangesSynchronizer. The click handlers take a
 * ProcessorSettingsBackup of m_processor and then set the shared ProcessorAsyncSettings so the
 * clicked control is swapped for a helper control and cancel is enabled. They then await the
 * operation and turn a UserBreakException into an undo/redo success callback instead of letting it
 * propagate. The two adapt routines share one sequence: heuristic check, brush selection backup,
 * processor flags from checkboxes, the awaited AdaptApproximal call, then revisualization and
 * re-backup. A ToothProcessorException in either routine is shown to the user and reset rather
 * than rethrown.
 */
using DentalProcessors;
using DentalBaseDotNet;
using DentalData;
using DentalData.Config;
using DentalHelperLib;
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DentalConfig;

namespace DentalProcessorControls
{
	public partial class FreeformProcessorControl : IProcessorControl, ICanDropFilesToMainWindow
	{
		/// <summary>
		/// Guarded on m_processor, so a click with no processor does nothing. Two restorers are
		/// created. The one tied to the watchdog is disposed explicitly in finally. The one with a
		/// null watchdog is scoped by using, so it is disposed after the settings backup.
		/// </summary>
		private async void ButtonAutoAdjust_Click(object sender, RoutedEventArgs e)
		{
			if (m_processor != null)
			{
				bool cancelHappened = false;

				var changesBackupRestorer = BackupUpcomingChangesSynchronizer(
					true,
					AsyncAwaitHelper.WatchDog,
					true);
				using (var changesBackupRestorerNoBrush = BackupUpcomingChangesSynchronizer(
					true,
					null,
					true))
				{
					using (IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup processorAsyncSettingsBackup = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
					{
						try
						{
							// Assigned after the ProcessorSettingsBackup was built from
							// m_processor, so that object was created before these values changed.
							ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = sender;
							ProcessorAsyncSettings.EnableCancel = true;

							await AutoAdjustApproximal();
						}
						catch (UserBreakException)
						{
							// Only user cancellation is caught here; any other exception still
							// runs finally and then escapes the async void handler.
							cancelHappened = true;
						}
						finally
						{
							if (changesBackupRestorer != null)
							{
								// Disposed before the undo/redo callback below, and nulled so it
								// is disposed only once.
								changesBackupRestorer.Dispose();
								changesBackupRestorer = null;
							}

							// treat cancelling as error to leave a stable UI; on a cancel, the processor already did the clean-up
							if (m_processor != null && cancelHappened && AsyncAwaitHelper != null && !AsyncAwaitHelper.Rejected)
							{
								// m_processor is checked again because it may have been cleared
								// while the operation was awaited.
								m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(m_processor.m_UndoRedoControlInformation, true);
							}
						}
					}
				}
			}
		}


		/// <summary>
		/// Follows the same flow as ButtonAutoAdjust_Click, but with a single restorer created with
		/// the same arguments as that handler's explicitly disposed one.
		/// </summary>
		private async void ButtonCutOcclusions_Click(object sender, RoutedEventArgs e)
		{
			if (m_processor != null)
			{
				bool cancelHappened = false;

				var changesBackupRestorer = BackupUpcomingChangesSynchronizer(
					true,
					AsyncAwaitHelper.WatchDog,
					true);
				using (IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup processorAsyncSettingsBackup = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
				{

					try
					{
						ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = sender;
						ProcessorAsyncSettings.EnableCancel = true;

						await CutOcclusions();
					}
					catch (UserBreakException)
					{
						cancelHappened = true;
					}
					finally
					{
						if (changesBackupRestorer != null)
						{
							changesBackupRestorer.Dispose();
							changesBackupRestorer = null;
						}

						// treat cancelling as error to leave a stable UI; on a cancel, the processor already did the clean-up
						if (m_processor != null && cancelHappened && AsyncAwaitHelper != null && !AsyncAwaitHelper.Rejected)
						{
							m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(m_processor.m_UndoRedoControlInformation, true);
						}
					}
				}
			}
		}


		/// <summary>
		/// Follows the same flow again, but here the restorer is created with two arguments, so the
		/// third parameter that the other handlers pass as true takes its default.
		/// </summary>
		private async void ButtonCutApproximal_Click(object sender, RoutedEventArgs e)
		{
			if (m_processor != null)
			{
				bool cancelHappened = false;

				var changesBackupRestorer = BackupUpcomingChangesSynchronizer(
					true,
					AsyncAwaitHelper.WatchDog);
				using (IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup processorAsyncSettingsBackup = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
				{
					try
					{
						ProcessorAsyncSettings.ReplaceThisControlWithHelperControlWhileRunning = sender;
						ProcessorAsyncSettings.EnableCancel = true;

						await CutApproximal();
					}
					catch (UserBreakException)
					{
						cancelHappened = true;
					}
					finally
					{
						if (changesBackupRestorer != null)
						{
							changesBackupRestorer.Dispose();
							changesBackupRestorer = null;
						}

						// treat cancelling as error to leave a stable UI; on a cancel, the processor already did the clean-up
						if (m_processor != null && cancelHappened && AsyncAwaitHelper != null && !AsyncAwaitHelper.Rejected)
						{
							m_UndoRedoControlInformation_OnUndoRedoActionSuccessEvent(m_processor.m_UndoRedoControlInformation, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs inside nested HourGlassHolder, DisablePreformVisualizationLock and restorer scopes.
		/// A ToothProcessorException is reported and reset, and the method then completes normally,
		/// so a caller awaiting it sees no failure.
		/// </summary>
		protected async Task AdaptApproximal()
		{
			try
			{
				//Mark features which have been segmented with SE, IN or OUT as not to be adapted before anything else happens
				List<FeatureLabelBackup> plofesParts = new List<FeatureLabelBackup>();

				using (HourGlassHolder hh = new HourGlassHolder())
				{
					using (DisablePreformVisualizationLock dl = new DisablePreformVisualizationLock(this))
					{
						using (var changesBackupRestorer = BackupUpcomingChangesSynchronizer(
							true,
							null,
							true))
						{
							try
							{
								// The check short-circuits. A setting of 0 or below, or
								// AdaptToDisks true, allows adaptation without calling the
								// consistency check. With a setting of 2 and AdaptToDisks false,
								// the result comes from the check, which may show a message
								// itself.
								var allowPreparationMarginHeuristicToothNumberCheck = (DentalData.Config.ApplicationSettings.PreparationMarginHeuristicToothNumberCheck <= 0 ||
									_adjustingOcclusionsProcessor.AdaptToDisks || //AdaptToDisks is incompatible with this feature
									PreparationMarginProcessor.CheckPreparationsAreConsistentWithOtherTeethAndShowMessage(_adjustingOcclusionsProcessor.ApplicableTeeth, true, true));

								if (allowPreparationMarginHeuristicToothNumberCheck)
								{
									if (SelectionBrushCheck)
									{
										_SelectionWithBrush.BackupAllWithBrushSelection(ToothPartsToBrush());
									}

									// The brush marker label is excluded only while
									// AdaptApproximal runs; it is set back to 0 once that call
									// returns.
									_adjustingOcclusionsProcessor.ExcludedFeatureLabels = _SelectionWithBrush != null ? OcclusionsSelectionWithBrush.GetBrushSelectionFeatureLabelMarker() : 0;
									if (cbAdaptApproximalReducedToAnatomicParts != null && IsVisibleAndEnabled(cbAdaptApproximalReducedToAnatomicParts))
									{
										// The flag is inverted: a checked box sets it to false.
										_adjustingOcclusionsProcessor.AdaptReducedPartsToAnatomicNeighborsEvenWhenTheyHaveReducedNeighbors = !(bool)cbAdaptApproximalReducedToAnatomicParts.IsChecked;
									}

									// Fills plofesParts with label backups that the finally block
									// disposes.
									_adjustingOcclusionsProcessor.MarkPreparationMarginOnUnsegmentedParts(plofesParts);

									if (AdaptApproximalBlockoutFeatureAllowedAtAll && IsVisibleAndEnabled(approximalBlockoutCheckbox))
									{
										// The last used state is recorded only when the blockout
										// feature is allowed and the checkbox is visible and
										// enabled.
										m_processor.LastUsedBlockOutNeighborCheckbox = approximalBlockoutCheckbox.IsChecked;
									}

									// An indeterminate checkbox counts as unchecked, and blockout
									// is requested only if the feature is also allowed.
									bool approximalBlockoutCheckboxState = approximalBlockoutCheckbox.IsChecked ?? false;
									// Runs through the async helper. The first argument, false, is
									// the only one that differs from the call in
									// AdaptApproximalPreservingShape.
									await AsyncAwaitHelper.callFuncAsync(() => { _adjustingOcclusionsProcessor.AdaptApproximal(false, PullToNeighbor, AdaptApproximalBlockoutFeatureAllowedAtAll && approximalBlockoutCheckboxState); });

									UpdateBlockoutMarkerVisibility();

									if (SelectionBrushCheck)
									{
										_SelectionWithBrush.Revisualize(ToothPartsToBrush());
									}

									_adjustingOcclusionsProcessor.ExcludedFeatureLabels = 0;
									// Backing up again after the excluded labels are cleared
									// captures the brush selection as it stands after adaptation.
									if (SelectionBrushCheck)
									{
										_SelectionWithBrush.BackupAllWithBrushSelection(ToothPartsToBrush());
									}
								}
							}
							finally
							{
								// Runs even when the adaptation throws; null entries are skipped.
								foreach (var savedParts in plofesParts)
								{
									if (savedParts != null)
									{
										savedParts.Dispose();
									}
								}
							}
						}
					}
				}
			}
			catch (ToothProcessorException curExc)
			{
				// Each reason gets its own message box before the processor's exception state is
				// reset.
				foreach (var reason in curExc.Reasons)
				{
					SolverenMessageBox.Show(reason);
				}

				_adjustingOcclusionsProcessor.ProcessorExceptionReset();
			}
		}

		/// <summary>
		/// Takes the same steps as AdaptApproximal, without the plofesParts marking and calling
		/// AdaptApproximal with true. On success, and when the setting allows, CutApproximal
		/// follows outside all scopes.
		/// </summary>
		protected async Task AdaptApproximalPreservingShape()
		{
			// Cleared only in the ToothProcessorException handler; any other exception leaves the
			// method before this is read.
			bool adaptSucceeded = true;

			try
			{
				using (HourGlassHolder hh = new HourGlassHolder())
				{
					using (DisablePreformVisualizationLock dl = new DisablePreformVisualizationLock(this))
					{
						using (var changesBackupRestorer = BackupUpcomingChangesSynchronizer(
							true,
							null,
							true))
						{
							var allowPreparationMarginHeuristicToothNumberCheck = (DentalData.Config.ApplicationSettings.PreparationMarginHeuristicToothNumberCheck <= 0 ||
								_adjustingOcclusionsProcessor.AdaptToDisks || //AdaptToDisks is incompatible with this feature
								PreparationMarginProcessor.CheckPreparationsAreConsistentWithOtherTeethAndShowMessage(_adjustingOcclusionsProcessor.ApplicableTeeth, true, true));

							if (!allowPreparationMarginHeuristicToothNumberCheck)
							{
								// Returning here disposes the open scopes and also skips the
								// CutApproximal step below.
								return;
							}

							if (SelectionBrushCheck)
							{
								_SelectionWithBrush.BackupAllWithBrushSelection(ToothPartsToBrush());
							}

							_adjustingOcclusionsProcessor.ExcludedFeatureLabels = _SelectionWithBrush != null ? OcclusionsSelectionWithBrush.GetBrushSelectionFeatureLabelMarker() : 0;
							if (cbAdaptApproximalReducedToAnatomicParts != null && IsVisibleAndEnabled(cbAdaptApproximalReducedToAnatomicParts))
							{
								_adjustingOcclusionsProcessor.AdaptReducedPartsToAnatomicNeighborsEvenWhenTheyHaveReducedNeighbors = !(bool)cbAdaptApproximalReducedToAnatomicParts.IsChecked;
							}

							if (AdaptApproximalBlockoutFeatureAllowedAtAll && IsVisibleAndEnabled(approximalBlockoutCheckbox))
							{
								m_processor.LastUsedBlockOutNeighborCheckbox = approximalBlockoutCheckbox.IsChecked;
							}

							bool approximalBlockoutCheckboxState = approximalBlockoutCheckbox.IsChecked ?? false;
							await AsyncAwaitHelper.callFuncAsync(() => { _adjustingOcclusionsProcessor.AdaptApproximal(true, PullToNeighbor, AdaptApproximalBlockoutFeatureAllowedAtAll && approximalBlockoutCheckboxState); });

							UpdateBlockoutMarkerVisibility();

							if (SelectionBrushCheck)
							{
								_SelectionWithBrush.Revisualize(ToothPartsToBrush());
							}

							_adjustingOcclusionsProcessor.ExcludedFeatureLabels = 0;
							if (SelectionBrushCheck)
							{
								_SelectionWithBrush.BackupAllWithBrushSelection(ToothPartsToBrush());
							}
						}
					}
				}
			}
			catch (ToothProcessorException curExc)
			{
				foreach (var reason in curExc.Reasons)
				{
					SolverenMessageBox.Show(reason);
				}

				_adjustingOcclusionsProcessor.ProcessorExceptionReset();
				adaptSucceeded = false;
			}

			// Reached only after the scopes above are disposed, so CutApproximal starts without
			// the HourGlassHolder and visualization lock of this method held.
			if (adaptSucceeded && DentalData.Config.ApplicationSettings.CutIntersectionsAfterShapePreservingAdaptation)
			{
				await CutApproximal();
			}
		}
	}
}
