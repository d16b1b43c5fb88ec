/*
 * Handles the confirming viewer click of a tooth copy-and-paste workflow and the buttons that
 * re-run segmentation. When mouse follow is off, DoneClicked checks the clicked part and creates a
 * segment on the async helper. It queues extra Ctrl-clicks made while that work runs and replays
 * one through the Dispatcher afterwards; when mouse follow is on, the click instead confirms the
 * placement and assigns a tooth number. UpdateExtractionModeAsync brings the active segment in
 * line with the extraction toggle, then either picks a tooth number or turns on mouse follow. The
 * ApplyCorrection wrappers run CorrectSegmentation through the same helper, and
 * AsyncAwaitHelper.IsRunning is cleared in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalHelperLib;
using DentalProcessors;
using GalaSoft.MvvmLight;
using DentalGUIHelper;
using MessageBox = DentalConfig.SolverenMessageBox;
using ApplicationSettings = DentalData.Config.ApplicationSettings;

namespace DentalProcessorControls
{
	public partial class CopyAndPasteToothProcessorControl : IProcessorControl, IUndoRedo, ICorrectPlacementInfoBoxViewModel
	{
		/// <summary>
		/// Entry point for a viewer click; setting IgnoreFurtherEvents marks the click as consumed
		/// so later handlers skip it.
		/// </summary>
		public async void DoneClicked(ViewerMouseEventArgs? argsMayBeNull)
		{
			// While freeforming, a click only ends freeform mode and is consumed.
			if (_isFreeforming)
			{
				_isFreeforming = false;
				if (argsMayBeNull is not null)
				{
					argsMayBeNull.IgnoreFurtherEvents = true;
				}

				return;
			}

			// Make sure a scan is selected and the mouse has been clicked on a valid part.
			if (m_processor is null || argsMayBeNull is null || argsMayBeNull.ViewerObject is null ||
			    argsMayBeNull.ObjectPartInfo is null || argsMayBeNull.ObjectPartInfo.LocationGlobal.isNaN_Or_Infinity ||
			    argsMayBeNull.MouseEventArgs.Button != System.Windows.Forms.MouseButtons.Left)
			{
				return;
			}

			if (popUpIsOpen == true)
			{
				return;
			}

			if (tabAuto.IsSelected == false)
			{
				return;
			}

			// Check if additional click mode should be activated.
			var additionalMode              = (((System.Windows.Forms.Keys)argsMayBeNull.ModifierKeys & System.Windows.Forms.Keys.Control) > 0) && ((SelectedTargetType.TargetType != ToothPartType.LibraryToothModel) || ApplicationSettings.CopyAndPasteLibraryModelSTRGClickEnabled);
			GetScene().OnViewerKeyUp -= CopyAndPasteToothProcessorControl_OnViewerKeyUp;

			var clickPart = argsMayBeNull.ViewerObject as ToothPart;
			if (clickPart is null)
			{
				return;
			}

			// Snapshot of the objects under the cursor at click time; FindTargetToothNumber uses
			// it after the await below.
			m_processor.ObjectsUnderMouseOnClick = GetScene().ObjectsUnderCursor;
			// Without mouse follow the click chooses a source and builds a segment; the code after
			// this block handles the confirming click in mouse-follow mode.
			if (MouseFollow == false)
			{
				// Check that things are setup correctly

				if ((clickPart.PartType == ToothPartType.Inlay) && (m_processor.CurrentTargetType == ToothPartType.Inlay))
				{
					DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation.StringFormat("CopyAndPasteToothProcessor.SourceCannotBeTarget", ConfigBase.Translation[Enum.GetName(typeof(ToothPartType), ToothPartType.Inlay)]), "CopyAndPasteToothProcessor.TargetError", MessageBoxImage.Hand);
					argsMayBeNull.IgnoreFurtherEvents = true;
					return;
				}

				if (!AllowedSourceParts.Contains(clickPart.PartType))
				{
					return;
				}

				// The part must be a source input part, or a reconstruction input part while the
				// copy-reconstruction checkbox is checked.
				if (!m_processor.GetSourceInputParts().Contains(clickPart.PartType) && !(m_processor.GetSourceReconstructionInputParts().Contains(clickPart.PartType) && chkCopyReconstruction.IsChecked.GetValueOrDefault(false)))
				{
					return;
				}

				// A part already modified by this processor is skipped while
				// CopyAndPasteToothCanCopyReconstructions is negative.
				if (m_processor.GetModifiedParts().Contains(clickPart.PartType) && clickPart.GetProcessorsUsed(typeof(CopyAndPasteToothProcessor)) && ApplicationSettings.CopyAndPasteToothCanCopyReconstructions < 0)
				{
					return;
				}

				// From here on the click counts as handled, even on the early returns below.
				argsMayBeNull.IgnoreFurtherEvents = true;
				if (m_processor.SegmentedTeeth.Contains(clickPart))
				{
					return;
				}

				// During a running segmentation only Ctrl-clicks on the same part are kept in
				// enquedClicks; every other click is dropped.
				if (AsyncAwaitHelper.IsRunning)
				{
					if (additionalMode && (runningOnPart == clickPart))
					{
						enquedClicks.Add(argsMayBeNull);
					}

					return;
				}

				var clickLoc = argsMayBeNull.ObjectPartInfo.LocationGlobal;
				if (ApplicationSettings.DebugCopyAndPasteShowRedoButton && (m_processor.GetClickLocationForDebugging() is not null))
				{
					button_debugLastClick.Visibility = Visibility.Visible;
				}

				try
				{
					runningOnPart = clickPart;
					// Shift must be the only modifier (an equality test, so Shift+Alt fails), or
					// additional mode must be active.
					RawMode       = (((System.Windows.Forms.Keys)argsMayBeNull.ModifierKeys == System.Windows.Forms.Keys.Shift) || additionalMode);

					CurrentSegmentIsMultiple = additionalMode;
					GetScene().OnViewerKeyUp -= CopyAndPasteToothProcessorControl_OnViewerKeyUp;

					// Set before the await so clicks arriving meanwhile take the queue branch
					// above; the finally block clears it.
					AsyncAwaitHelper.IsRunning = true;

					if ((clickPart.PartType == ToothPartType.Inlay) && (m_processor.CurrentTargetType != ToothPartType.Inlay))
					{
						CopiedFromSitu = true;
					}

					// Reconstruction parts are copied directly without CreateSegment, then
					// placement starts by mouse follow.
					if (m_processor.GetSourceReconstructionInputParts().Contains(clickPart.PartType))
					{
						m_processor.CopyReconstruction(clickPart);
						EnableMouseFollow();
					}
					else
					{
						// ConfigureAwait(true) resumes on the UI thread, which the control updates
						// that follow need.
						if (await AsyncAwaitHelper.callFuncAsync(() => m_processor.CreateSegment((CopyAndPasteToothProcessor.AdditionalSegmentationMode)AdditionalSegmentationModeSetting, clickPart, clickLoc, clickPart == null)).ConfigureAwait(true))
						{
							UpdateEnabledModes();

							// Only one queued click is replayed per pass. The Dispatcher runs it
							// after this call's finally has cleared IsRunning and runningOnPart,
							// so the replay is not queued again.
							if (enquedClicks.Count > 0)
							{
								var nextClick = enquedClicks.First();
								_ = enquedClicks.Remove(nextClick);

								_ = Dispatcher.BeginInvoke(new Action(() =>
								{
									if (!IsFreeforming()) // do not do on freeform
									{
										if (ApplicationSettings.CopyAndPasteInstantSegmentationRakes)
										{
											DoneClicked(nextClick);
										}
										else
										{
											HandleModifiedAspects(List_Modified_Aspects_COPYANDPASTE);
										}
									}
								}));
							}
							else if (MouseFollowAllowed)
							{
								EnableMouseFollow();
							}
							else if ((m_processor.CurrentTargetType != ToothPartType.Inlay) || ExtractionModeSelected)
							{
								UndoEnabled = true;
								if (!ExtractionModeSelected)
								{
									CopiedFromSitu = true;
								}

								int targetToothNumber;
								// -1 means no number was chosen. It stays -2 when the segment
								// already holds a valid tooth number, so neither SetToothNumber
								// nor the undo below runs in that case.
								targetToothNumber = -2;
								if ((m_processor.SegmentedTooth.Tooth?.ToothNumber is null) || !ToothSorter.VALID_TOOTH_NUMBER(m_processor.SegmentedTooth.Tooth.ToothNumber))
								{
									targetToothNumber = FindTargetToothNumber(argsMayBeNull.ViewerObject as ToothPart, m_processor.ObjectsUnderMouseOnClick);
								}

								// Example: FindTargetToothNumber returns 15, so
								// SetToothNumber(15); it returns -1 with no popup open, so the
								// click is undone.
								if (targetToothNumber >= 0)
								{
									SetToothNumber(targetToothNumber);
								}

								// Don't undo if the user just canceled the selection window
								if ((targetToothNumber == -1) && (!PopupIsOpen))
								{
									undoClickButton_Click(this, new RoutedEventArgs());
								}
							}

							UpdateEnabledModes();
						}

						// error handeling
						else
						{
							enquedClicks.Clear();
							if (!string.IsNullOrEmpty(m_processor.CreateSegmentError))
							{
								DentalGUIHelper.SolverenNotification.Show(m_processor.CreateSegmentError, "CopyAndPasteToothProcessor.SourceError", MessageBoxImage.Hand);
								SwitchToTab(tabMargin);
							}
							else
							{
								DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation["ToothSegmentationProcessorControl.AutoSegmentationFailed"], "CopyAndPasteToothProcessor.SourceError", MessageBoxImage.Hand);
								SwitchToTab(tabSegmentationCorrection);
							}

							// pass through after error
							tabSegmentationCorrection.IsEnabled = true;
							tabMargin.IsEnabled                 = true;
						}
					}
				}
				catch (ToothProcessorException e)
				{
					if (e.WhatWentWrong.Contains("InlayNotSupported"))
					{
						DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation["CopyAndPasteProcessor.InlayModelUnsupported.Caption"],
							ConfigBase.Translation["CopyAndPasteToothProcessor.TargetError"], MessageBoxImage.Hand);
					}
					else
					{
						DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation["CopyAndPasteToothProcessor.ErrorOcclusal"], "", MessageBoxImage.Exclamation);
					}
				}
				catch (UserBreakException)
				{
					return;
				}
				finally
				{
					runningOnPart = null;
					if (AsyncAwaitHelper is not null)
					{
						AsyncAwaitHelper.IsRunning = false;
					}
				}
				return;
			}

			// Mouse-follow mode: this click confirms where the segment is placed.
			argsMayBeNull.IgnoreFurtherEvents = true;
			// With an inlay or sprue source, clicking that same source as the target is rejected
			// when the segmented tooth has the same part type.
			if ((m_processor.SourceScandata.PartType == ToothPartType.Inlay) || (m_processor.SourceScandata.PartType == ToothPartType.Sprue))
			{
				if (clickPart == m_processor.SourceScandata && m_processor.SegmentedTooth.PartType == clickPart.PartType)
				{
					DentalGUIHelper.SolverenNotification.Show(ConfigBase.Translation.StringFormat("CopyAndPasteToothProcessor.SourceCannotBeTarget", ConfigBase.Translation[Enum.GetName(typeof(ToothPartType), m_processor.SourceScandata.PartType)]), "CopyAndPasteToothProcessor.TargetError", MessageBoxImage.Hand);
					argsMayBeNull.IgnoreFurtherEvents = true;
					return;
				}
			}

			AdditionalClickMode = false;
			// Mouse follow is turned off before the tooth number is set.
			DisableMouseFollow(false);


			//finalize segment here in graphic mode

			var toothToothNumber = -1;
			if ((m_processor.SegmentedTooth.Tooth?.ToothNumber is null) || !ToothSorter.VALID_TOOTH_NUMBER(m_processor.SegmentedTooth.Tooth.ToothNumber))
			{
				toothToothNumber = FindTargetToothNumber(argsMayBeNull.ViewerObject as ToothPart, null);
			}

			if (toothToothNumber != -2)
			{
				SetToothNumber(toothToothNumber);
			}
		}

		/// <summary>
		/// Runs after the extraction toggle or target changes. The HourGlassHolder lives until the
		/// method ends, and the finally block clears IsRunning on every path.
		/// </summary>
		private async Task UpdateExtractionModeAsync()
		{
			using var hourGlass = new HourGlassHolder();
			try
			{
				//the currently active segment
				var segment = m_processor.ActiveSegment;

				//if the extraction mode has changed
				if (ExtractionModeChanged == true)
				{
					// A mode change reopens the segment: the tooth selection is reinitialised and
					// the segment is unfinalized before any undo or extraction.
					InitializeToothSelectionControl();
					//sets IsFinalized false of the segment
					m_processor.UnfinalizeCurrentSegment();

					//if auto mode is switched off
					if ((ExtractionModeSelected == false) && (SelectedTargetType.TargetType == ToothPartType.NotSet))
					{
						//if the segment is not extracted but has a sourceScan
						if (!segment.ExtractionModeActive && segment.IsExtracted)
						{
							//undo the extraction and set the segment to non-extracted
							segment.UndoExtraction();
						}

						//undo mousefollow and set target-mode to application setting
						undoClickButton_Click(this, new RoutedEventArgs());
						// Switching auto mode off undoes the click, restores the target mode from
						// settings and ends early; the finally block still runs.
						SetTargetModeFromApplicationSetting(false);
						return;
					}

					//if auto mode is switched on
					else
					{

						RaisePropertyChanged(nameof(ToothNumberDescription));
						RaisePropertyChanged(nameof(ToothNumberAvailable));
						//if the segment is extracted and the SourceScan is set
						if (segment.ExtractionModeActive && !segment.IsExtracted && segment.SourceScan != null && segment.SegmentedTooth != null)
						{
							//make sure the graphical modes aren't active
							mouseFollowObject.Reset(true);
							// Mouse follow has to be off before the extraction changes the
							// segment.
							DisableMouseFollow(false);

							//initialize variables
							AsyncAwaitHelper.IsRunning = true;

							//perform the extraction on the target model
							await AsyncAwaitHelper.callFuncAsync(() => VirtualToothExtractionProcessor.Extract(segment.SourceScan, 64, 16777216, segment));
						}

						//if the segment isn't extracted but there is a SourceScan
						else if (!segment.ExtractionModeActive && segment.IsExtracted)
						{
							//undo the extraction
							segment.UndoExtraction();
						}

						// Enabled modes are refreshed here and again after this block.
						UpdateEnabledModes();
					}

				}

				//update more modes
				UpdateEnabledModes();

				//if auto-mode is active
				if (ExtractionModeSelected == true)
				{
					//deactivate mousefollow
					DisableMouseFollow(false);

					//if toothNumber has not been set
					if (SelectedTargetType.TargetType != ToothPartType.NotSet && m_processor.SegmentedTooth != null)
					{
						// Tooth-number choice as in DoneClicked, but searched from the active
						// segment's source scan; -1 with no popup open undoes the click.
						if ((m_processor.SegmentedTooth.Tooth?.ToothNumber is null) || !ToothSorter.VALID_TOOTH_NUMBER(m_processor.SegmentedTooth.Tooth.ToothNumber))
						{
							int toothNumber;
							toothNumber = -1;
							toothNumber = FindTargetToothNumber(m_processor.ActiveSegment.SourceScan, m_processor.ObjectsUnderMouseOnClick);
							if (toothNumber >= 0)
							{
								SetToothNumber(toothNumber);
							}

							// undo if the user just canceled the selection window
							if ((toothNumber == -1) && !PopupIsOpen)
							{
								undoClickButton_Click(this, new RoutedEventArgs());
							}
						}
					}

					//show gingiva margin panel only if undo is enabled
					collapseGingivaPanel.Visibility = UndoEnabled ? Visibility.Visible : Visibility.Collapsed;
				}

				//if graphical mode
				else
				{
					//if the toothNumber hasnt been set yet
					if (m_processor.SegmentedTooth != null && (m_processor.SegmentedTooth.Tooth?.ToothNumber is null || !ToothSorter.VALID_TOOTH_NUMBER(m_processor.SegmentedTooth.Tooth.ToothNumber)))
					{
						//activate mouse-follow
						EnableMouseFollow();
					}

					//hide the gingiva margin-panel
					collapseGingivaPanel.Visibility = Visibility.Collapsed;

					//reset the direction-flip-button for collapsing gingiva
					if (btnCollapseGingivaChangeDir.IsChecked.GetValueOrDefault(false))
					{
						btnCollapseGingivaChangeDir.IsChecked = false;
					}
				}



				// The segment is finalized only when the mode did not change and the tooth has a
				// valid number; after a change it stays unfinalized.
				if (!ExtractionModeChanged && m_processor.SegmentedTooth != null && m_processor.SegmentedTooth.Tooth?.ToothNumber != null && ToothSorter.VALID_TOOTH_NUMBER(m_processor.SegmentedTooth.Tooth.ToothNumber))
				{
					m_processor.FinalizeCurrentSegment();
				}
			}
			finally
			{
				if (AsyncAwaitHelper is not null)
				{
					AsyncAwaitHelper.IsRunning = false;
				}
			}
		}

		/// <summary>
		/// Async void click wrapper; only UserBreakException is swallowed.
		/// </summary>
		private async void ApplyCorrectionClicked()
		{
			try
			{
				_ = await ApplyCorrection();
			}
			catch (UserBreakException)
			{ }
		}

		/// <summary>
		/// Re-runs segmentation from the user's corrections and returns true on success, false with
		/// no processor or on failure.
		/// </summary>
		private async Task<bool> ApplyCorrection()
		{
			if (m_processor == null)
			{
				return false;
			}

			// The external margin is kept unless the margin tab is disabled by setting or the
			// keep-margin checkbox is unchecked; an indeterminate checkbox counts as checked.
			var useExternalMargin          = (!ApplicationSettings.CopyAndPasteNoMarginTab) && (chkKeepMargin.IsChecked.GetValueOrDefault(true));
			if (!useExternalMargin)
			{
				m_processor.Clear();
			}

			// Marked segmented before running and reset to false on failure; the painting-changed
			// flags clear so the corrections count as applied.
			m_processor.IsSegmented             = true;
			segmentationPaintingChanged         = false;
			segmentationPaintingChangedSinceLastBackup = false;

			var success = await AsyncAwaitHelper.callFuncAsync(new Func<bool>(CorrectSegmentation));
			if (!success)
			{
				m_processor.IsSegmented = false;
				// On failure the processor's CreateSegmentError text is shown in a modal box.
				_ = MessageBox.Show(m_processor.CreateSegmentError, ConfigBase.Translation["CopyAndPasteToothProcessor.SourceError"], MessageBoxButton.OK, MessageBoxImage.Hand);
			}
			else
			{
				UndoEnabled = true;
				SwitchToTab(tabAuto);
			}

			return success;
		}

		private async void ApplyRawCorrectionClicked()
		{
			try
			{
				// RawMode is set before the shared correction path and is not reset here.
				RawMode = true;
				_ = await ApplyCorrection();
			}
			catch (UserBreakException)
			{ }
		}

		private async void ApplyMarginClicked()
		{
			try
			{
				// Applies the margin changes through ApplyChangesAsync; a user break is swallowed.
				_ = await ApplyChangesAsync();
			}
			catch (UserBreakException)
			{ }
		}
	}
}
