/*
 * Handles the chain-mode actions of the correct-placement control: two reset buttons, leaving
 * chain mode, applying segmented-tooth offsets and creating ortho restorative tooth models. The
 * two resets and OnDeActivate first wait for running async tasks through AsyncAwaitHelper, then
 * work on the shared m_processor and m_Viewer. Both resets take one of two paths chosen by
 * ApplicationSettings.ChainModeResetUseBackupInfo: a sequence of backup-based processor steps, or
 * a single processor reset placed between full synchronized backups. OnDeActivate undoes what
 * chain mode set up: viewer handlers, freeform settings, symmetry toggles and the undo/redo
 * information.
 */
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using welnodor.Maintenance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;

namespace DentalProcessorControls;

public partial class CorrectPlacementProcessorControlNew : IProcessorControl, IUserControlRegistrationObserver
{
	private enum AdaptationOptions
	{
		None,

		Morph,

		Cut
	}

	/// <summary>
	/// Resets the chain to the current placement while keeping pinned teeth, and does nothing while
	/// the viewer is in mouse-view mode or freeforming is in progress.
	/// </summary>
	private async void ChainMode_ResetToCurrentAndKeepPinned(object sender, RoutedEventArgs e)
	{
		if (m_processor == null)
		{
			return;
		}
		await AsyncAwaitHelper?.AwaitForRunningTasks();
		if (m_Viewer.IsMouseViewIsActivated || m_Viewer.IsFreeformingGoingOnRightNow(false))
		{
			return;
		}
		SolverenAppInfo.StatisticsLogUsage("CorrectPlacement_ChainMode_ResetToCurrentAndKeepPinned");
		// The backup-based path runs processor steps in a fixed order: save the current
		// configuration, reset to reference, refresh axes, update the chain config from backup
		// IDs, then move pinned teeth.
		if (ApplicationSettings.ChainModeResetUseBackupInfo)
		{
			if (ApplicationSettings.ChainModeWithOnTheFly_ApplyOnMouseUp_Allowed)
			{
				ChainModeWithOnTheFly_UpdateInternalData();
				ChainModeWithOnTheFly_ResetDeformations_AllTPs();
			}
			// Only toggles that are currently checked are cleared, and a null IsChecked counts as
			// unchecked.
			if (buttonOverallSymmetryInChainOnly.IsChecked ?? false)
			{
				buttonOverallSymmetryInChainOnly.IsChecked = false;
			}
			if (buttonFrontSymmetryInChainOnly.IsChecked ?? false)
			{
				buttonFrontSymmetryInChainOnly.IsChecked = false;
			}
			if (buttonBothOverallAndFrontSymmetryInChain.IsChecked ?? false)
			{
				buttonBothOverallAndFrontSymmetryInChain.IsChecked = false;
			}
			m_processor.ChainMode_ResetToCurrentAndKeepPinned_SaveCurrentConfiguration();
			m_processor.ChainMode_ResetToCurrentAndKeepPinned_ResetToReference();
			UpdateTPsAxes();
			m_processor.ChainMode_ResetToCurrentAndKeepPinned_UpdateChainConfigAfterUndoToBackupIDs();
			m_processor.ChainMode_ResetToCurrentAndKeepPinned_MovePinned();
			// Pinned bows are updated only when tooth-bow pinning is active.
			if (m_processor.PinToothBowActive())
			{
				m_processor.ChainMode_ResetToCurrentAndKeepPinned_UpdatePinnedBows();
			}
			ChainModeWithOnTheFly_UpdateInternalDataAndDeformations();
			DoFullSynchedBackup(enterTransaction: true, deselectAll: true, onlyIfTransactionIsClosed: false);
		}
		else
		{
			// Backups are taken both before and after ResetChainAndKeepPinned, so the state before
			// the reset and the state after it are each recorded.
			DoFullSynchedBackup(enterTransaction: true, deselectAll: true, onlyIfTransactionIsClosed: false);
			if (ApplicationSettings.ChainModeWithOnTheFly_ApplyOnMouseUp_Allowed)
			{
				ChainModeWithOnTheFly_ResetDeformations_AllTPs();
			}
			m_processor.ResetChainAndKeepPinned();
			DoFullSynchedBackup(enterTransaction: true, deselectAll: true, onlyIfTransactionIsClosed: false);
			ChainModeWithOnTheFly_UpdateInternalDataAndDeformations();
		}
	}

	/// <summary>
	/// Resets the whole jaw to the state it had when the processor started, with the same early
	/// exits as the chain reset.
	/// </summary>
	private async void ChainMode_ResetToProcessorStart(object sender, RoutedEventArgs e)
	{
		if (m_processor == null)
		{
			return;
		}
		await AsyncAwaitHelper?.AwaitForRunningTasks();
		if (m_Viewer.IsMouseViewIsActivated || m_Viewer.IsFreeformingGoingOnRightNow(false))
		{
			return;
		}
		SolverenAppInfo.StatisticsLogUsage("CorrectPlacement_ChainMode_ResetToProcessorStart");
		if (ApplicationSettings.ChainModeResetUseBackupInfo)
		{
			ChainMode_ResetToProcessorStart_UseStartCopy();
			// The on-the-fly steps run only when on-the-fly is allowed and the helper exists;
			// otherwise a single backup records the restored start copy.
			if (ApplicationSettings.ChainModeWithOnTheFly_ApplyOnMouseUp_Allowed && m_processor.OnTheFlyFreeformingHelper != null)
			{
				m_processor.ChainModeWithOnTheFly_HelperIATM(m_processor.OnTheFlyFreeformingHelper);
				ChainModeWithOnTheFly_UpdateInternalData_ForceOnTheFlyReinit();
				DoFullSynchedBackup(enterTransaction: true, deselectAll: true, onlyIfTransactionIsClosed: false);
				// Deformations for all tooth parts are recomputed only when the on-the-fly
				// checkbox is both enabled and checked, and another backup then records the
				// result.
				if (checkBoxChainModeWithOnTheFly.IsEnabled && (checkBoxChainModeWithOnTheFly.IsChecked ?? false))
				{
					m_processor.OnTheFlyFreeformingHelper?.ForChainMode_UpdateDeformation_AllTPs_AvoidAnyBackupsInbetween(false);
					DoFullSynchedBackup(enterTransaction: true, deselectAll: true, onlyIfTransactionIsClosed: false);
				}
			}
			else
			{
				DoFullSynchedBackup(enterTransaction: true, deselectAll: true, onlyIfTransactionIsClosed: false);
			}
		}
		else
		{
			DoFullSynchedBackup(enterTransaction: true, deselectAll: true, onlyIfTransactionIsClosed: false);
			if (ApplicationSettings.ChainModeWithOnTheFly_ApplyOnMouseUp_Allowed)
			{
				ChainModeWithOnTheFly_ResetDeformations_AllTPs();
			}
			// The fallback path resets the jaw globally, with a backup before it and a backup
			// after it, as in the chain reset.
			m_processor.ResetJawGlobal();
			DoFullSynchedBackup(enterTransaction: true, deselectAll: true, onlyIfTransactionIsClosed: false);
			ChainModeWithOnTheFly_UpdateInternalDataAndDeformations();
		}
	}

	public async Task OnDeActivate()
	{
		await AsyncAwaitHelper?.AwaitForRunningTasks();
		// The flag is cleared before the early return, so it ends up false even when there is no
		// processor or viewer, or the jaw model is not initialized.
		tabChainModeSelected = false;
		if (m_processor == null || m_Viewer == null || !m_processor.JawModelInitialized)
		{
			return;
		}
		SolverenAppInfo.StatisticsLogUsage("CorrectPlacement_ChainModeLeave");
		m_Viewer.MouseUp -= ChainMode_Viewer_MouseUpAfterFreeforming;
		m_Viewer.MouseLeave -= ChainMode_Viewer_MouseLeaveAfterFreeforming;
		// The freeform settings are edited through a local and then assigned back to the viewer;
		// auto backup is switched back on and move-all follows checkBoxAllSame, where null counts
		// as false.
		FreeformSettings freeformSettings = m_Viewer.FreeformSettings;
		freeformSettings.DisableFreeformAutoBackup = false;
		freeformSettings.MoveRotateScaleAll = checkBoxAllSame.IsChecked ?? false;
		m_Viewer.FreeformSettings = freeformSettings;
		DoFullSynchedBackup(enterTransaction: true, deselectAll: true, onlyIfTransactionIsClosed: false);
		buttonOverallSymmetryInChainOnly.IsChecked = false;
		buttonFrontSymmetryInChainOnly.IsChecked = false;
		buttonBothOverallAndFrontSymmetryInChain.IsChecked = false;
		// With tube interaction selected, the tooth bow is unpinned and its button is left
		// unchecked.
		if (RadioButtonTubeInteractionInChainMode.IsChecked ?? false)
		{
			m_processor.PinToothBow(keepButtonInChecked: false);
		}
		// Parts the processor added are removed from the chain-mode undo/redo information, and
		// null entries are skipped.
		if (undoRedoControlChainMode != null && undoRedoControlChainMode.UndoRedoControlInformation != null)
		{
			foreach (ToothPart addedToothPart in m_processor.AddedToothParts)
			{
				if (addedToothPart != null)
				{
					undoRedoControlChainMode.UndoRedoControlInformation.RemovePart(addedToothPart);
				}
			}
		}
		m_processor.CleanJawModel();
		AllowFreeformingOnAllPartsToModify();
		// This backup keeps the current selection, unlike the earlier one in this method.
		DoFullSynchedBackup(enterTransaction: true, deselectAll: false, onlyIfTransactionIsClosed: false);
		undoRedoControlChainMode.UndoRedoControlInformation = null;
		// The undo/redo information from the last chain-mode run drops all its parts, including
		// persistent ones, and is disposed, and the field is cleared.
		if (m_UndoRedoControlInformationForLastChainModeRun != null)
		{
			m_UndoRedoControlInformationForLastChainModeRun.RemoveParts(onlyNonPersistent: false);
			m_UndoRedoControlInformationForLastChainModeRun.Dispose();
			m_UndoRedoControlInformationForLastChainModeRun = null;
		}
	}

	/// <summary>
	/// Writes both segmented-tooth offsets to every applicable tooth. A slider with no value leaves
	/// that parameter unchanged on every tooth.
	/// </summary>
	private async Task ButtonApplySegmentedToothOffset_Click(object sender, RoutedEventArgs e)
	{
		if (m_processor == null)
		{
			return;
		}
		try
		{
			ErrorReporting.AddSessionEvent("ToothPlacementIATMOffsetToSegmentedToothApply");
			SolverenAppInfo.StatisticsLogUsage("ToothPlacementIATMOffsetToSegmentedToothApply");
			using (new DentalBaseDotNet.HourGlassHolder())
			{
				foreach (Tooth item in m_processor.ApplicableTeeth)
				{
					double? value = sliderOnTheFlyOffsetSegmentedToothOffset.Value;
					if (value.HasValue)
					{
						item.SetConstructionParam(ConstructionParam.OnTheFlyFreeforming_Offset_SegmentedTeeth, sliderOnTheFlyOffsetSegmentedToothOffset.Value);
					}
					value = sliderOnTheFlyOffsetSegmentedToothOffsetMolars.Value;
					if (value.HasValue)
					{
						item.SetConstructionParam(ConstructionParam.OnTheFlyFreeforming_Offset_SegmentedMolars, sliderOnTheFlyOffsetSegmentedToothOffsetMolars.Value);
					}
				}
				// Minimum-thickness data is rebuilt through callFuncAsync, and m_processor is
				// checked again afterwards because the field can be null by the time the await
				// resumes.
				await AsyncAwaitHelper.callFuncAsync(() => m_processor.OnTheFlyFreeformingHelper.Reinit_MinThicknessData());
				if (m_processor == null)
				{
					return;
				}
				btnApplySegmentedToothOffsetPending = false;
				btnApplySegmentedToothOffset.IsEnabled = true;
			}
		}
		catch (UserBreakException)
		{
		}
		catch (Exception ex)
		{
			ErrorReporting.HandleException(new Exception("ToothPlacementIATMOffsetToSegmentedToothApply", ex));
		}
	}

	/// <summary>
	/// Creates restorative tooth models and shows each one or its original, depending on which one
	/// the processor modifies.
	/// </summary>
	private async void buttonOrthoCreateRestorativeToothModels_Click(object sender, RoutedEventArgs e)
	{
		using (new DentalBaseDotNet.HourGlassHolder())
		{
			try
			{
				ErrorReporting.AddSessionEvent("SolverenOrthoCorrectPlacementButtonCreateOrthoRestorativePlan");
				SolverenAppInfo.StatisticsLogUsage("SolverenOrthoCorrectPlacementButtonCreateOrthoRestorativePlan");
				List<ToothPart> partsToModifyBefore = m_processor.GetAllPartsToModify(true);
				bool isRestorativesPlacementProcessor = m_processor is OrthoRestorativesCorrectPlacementProcessor;
				// Initial mode holds only for an initial-placement processor that is not also an
				// OrthoRestorativesCorrectPlacementProcessor.
				bool isInitialMode = m_processor is OrthoRestorativesCorrectInitialToothPlacementProcessor && !isRestorativesPlacementProcessor;
				Window window = Window.GetWindow(this);
				Dictionary<ToothPart, ToothPart> result = await AsyncAwaitHelper.callFuncAsync(() => CreateOrthoRestorativeToothModels(window, isInitialMode));
				if (result?.Count > 0)
				{
					// The result maps each original part to the part created for it, and only
					// created parts that have a tooth are listed in the notification.
					List<ToothPart> createdToothParts = result.Values.Where((ToothPart x) => x != null && x.Tooth != null).ToList();
					if (createdToothParts.Count > 0)
					{
						SolverenNotification.Show(ConfigBase.Translation.StringFormat("Ortho.GenerateOrthoRestorativeToothModelResultInfo", ToothPart.GenerateUserConsolidatedReadableStringForListOfToothParts(createdToothParts, "\n", null, true, false)), "Ortho.GenerateOrthoRestorativeToothModelResultInfo.Title", MessageBoxImage.Information, true);
						List<ToothPart> allPartsToModify = m_processor.GetAllPartsToModify(true);
						partsToModifyBefore.SequenceEqual(allPartsToModify);
						foreach (ToothPart key in result.Keys)
						{
							ToothPart toothPart = result[key];
							// Pairs with no created part, an empty mesh or no tooth are skipped.
							if (toothPart == null || toothPart.TriangleCount == 0 || toothPart.Tooth == null)
							{
								continue;
							}
							bool cachesUpdated = false;
							// Caches are refreshed when the setting requires it, or when the part
							// to modify for this tooth is not among the parts to modify. A change
							// event is then raised for the original's visibility and for the
							// geometry of both parts.
							if (ApplicationSettings.OrthoRestorativeCreateOrthoModelsShowButtonInCorrectPlacementUpdatesModifiedParts || !allPartsToModify.Contains(m_processor.GetPartToModify(key.Tooth)))
							{
								cachesUpdated = true;
								m_processor.TreatmentPlanOptionInteractiveSessionForceCacheUpdateForTooth(key.Tooth);
							}
							if (cachesUpdated)
							{
								t_OnChanged(this, new ChangedEventArgs(true, key, ToothChangedReason.Visibility, new List<Tooth> { key.Tooth }));
								t_OnChanged(this, new ChangedEventArgs(true, toothPart, ToothChangedReason.Geometry, new List<Tooth> { toothPart.Tooth }));
								t_OnChanged(this, new ChangedEventArgs(true, key, ToothChangedReason.Geometry, new List<Tooth> { key.Tooth }));
							}
							// Whichever of the two parts the processor modifies is shown and the
							// other is hidden; if it is neither, visibility stays as it was.
							if (m_processor.GetPartToModify(key.Tooth) == toothPart)
							{
								key.Visible = false;
								toothPart.Visible = true;
							}
							else if (m_processor.GetPartToModify(key.Tooth) == key)
							{
								key.Visible = true;
								toothPart.Visible = false;
							}
						}
					}
				}
			}
			catch (UserBreakException)
			{
			}
			// Runs after the work completes or after a user break.
			buttonOrthoCreateRestorativeToothModels_UpdateVisibility();
		}
	}
}
