/*
 * Starts a merge-parts processor run from the control and waits for it to finish. startAsync
 * checks guard conditions first. For surgical-guide processors it then runs the non-invasive
 * collision report and deletes old output. Next it copies the SLM checkbox into
 * MergeMeshesForMilling, clearing existing results when that value changes, and stores slider and
 * bite-splint parameters. It then calls Run through AsyncAwaitHelper and awaits
 * Handle_m_processor_MergePartsProcessorStopped. startAsyncNoResult skips Run, flags merged parts
 * for resaving and awaits the same stop handler with the stored myMergeRunId.
 */
using System.Linq;
using System.Windows;
using DentalBaseDotNet;
using DentalData;
using DentalHelperLib;
using DentalProcessors;

namespace DentalProcessorControls
{
	/// <summary>
	/// Interaction logic for MergePartsProcessorControl.xaml
	/// </summary>
	public partial class MergePartsProcessorControl : IProcessorControl, INextStepOption
	{
		/// <summary>
		/// Returns NOK when it cannot start, when the collision check fails or when clearing leaves
		/// no processor. Returns RETRY on a user break that was not rejected, and OK otherwise,
		/// including when the processor is already running at the inner check or there are no
		/// applicable teeth.
		/// </summary>
		private async System.Threading.Tasks.Task<RetVal> startAsync()
		{
			// Start is refused while IsPrepareActionRun is true or a stop handler still holds
			// handles; updateButtonState is called so the buttons match the refusal.
			if (m_processor == null || m_processor.IsRunning || IsPrepareActionRun == true || _Handle_m_processor_MergePartsProcessorStoppedIsRunning.HasHandles)
			{
				updateButtonState();
				return RetVal.NOK;
			}

			if (IsSurgicalGuideMergePartsProcessor)
			{
				var sgMP = m_processor as SurgicalGuideMergePartsProcessor;
				// The surgical guide base mesh is shown only while the prepare control action has
				// not finished.
				sgMP.ShowSurgicalGuideBaseMesh(
					!_prepareControlActionFinished
					);

				//CollisionDetectionService.RunCollisionDetectionForNonInvasiveCollisionAndInformUserAboutResult doesn't actually do the CollisionDetection, and only uses whatever results are already in the tooth (and is only responsible for telling the surgeon the outcome)
				var partsPresentInJawCheck = GetJaw().AllPartsOfTypes(ToothPartTypeCollection.NonInvasiveImplantPlanningParts);
				// Each design entry adds its bottom-design part, or its guide-design part when
				// there is none, so null entries can reach the list here.
				foreach (var item in GetJaw().SurgicalGuideData.SurgicalGuideDesignInformation.GetAll())
				{
					if (item.PartUsedForBottomDesign != null)
					{
						partsPresentInJawCheck.Add(item.PartUsedForBottomDesign);
					}
					else
					{
						partsPresentInJawCheck.Add(item.PartUsedForGuideDesign);//if PartUsedForBottomDesign is missing use PartUsedForGuideDesign
					}
				}
				// Nulls, duplicates and disposed viewer objects are removed before the list goes
				// to the collision service.
				partsPresentInJawCheck = partsPresentInJawCheck.Distinct().Where(tp => tp != null && tp.IsDisposedViewerObject == false).ToList();
				var resultsCollisionDetectionProceedement = CollisionDetectionService.RunCollisionDetectionForNonInvasiveCollisionAndInformUserAboutResult(
					GetJaw(),
					partsPresentInJawCheck
					);

				// A false result cancels through buttonCancel_Click, and nothing further is
				// started.
				if (!resultsCollisionDetectionProceedement)
				{
					//internally buttonCancel_Click will also finish all of the SurgicalGuideMergePartsProcessor stuff 
					buttonCancel_Click(null, null);
					return RetVal.NOK;
				}

				// Existing surgical guide output is deleted only after the collision check has
				// passed.
				DentalHelperLib.SurgicalGuideOutputManager.Instance(GetJaw()).DeleteSurgicalGuideOutputDataFromProjectDir();
			}

			// Reset to null rather than false; the guard above blocks only on true.
			IsPrepareActionRun = null;

			m_errorOccured = null;
			AcceptEnabled = false;
			buttonStart.IsEnabled = false; // disable start button while running
			removeButtonClicked = false;

			m_processor.ProcessorExceptionReset();
			using (HourGlassHolder hourGlassHolder = new HourGlassHolder())
			{
				if (m_processor.IsRunning == false)
				{
					//SLMProblemsWarning
					this.SLMProblemsWarningPanel.Visibility = Visibility.Collapsed;

					//test if Mergepart should be restarted from scratch due to user having changed "Merge Files for SLM Production" setting
					var updateMilling = m_processor.MergeMeshesForMilling != !(this.checkBoxForSLM.IsChecked == true);
					m_processor.MergeMeshesForMilling = !(this.checkBoxForSLM.IsChecked == true);//true if it should not merge if user is merging milling parts.
					if (updateMilling)
					{
						buttonClearExisting_Click(m_processor, null);
						// buttonClearExisting_Click can leave m_processor null, so the run stops
						// here.
						if(m_processor==null) return RetVal.NOK;
					}
					 
					if (m_processor.ApplicableTeeth.Count > 0)
					{
						using (HourGlassHolder hourGlassHolder2 = new HourGlassHolder())
						{
							m_errorOccured = false;

							if (requireStoreSaveAdditionalEnlargedPartSlidersToTeeth)
							{
								StoreSaveAdditionalEnlargedPartSlidersToTeeth();
								requireStoreSaveAdditionalEnlargedPartSlidersToTeeth = false;
							}

							if (IsBiteSplintToothCase)
							{
								IsBiteSplintToothCaseStoreParametersToTeeth();
							}

							using (var processorSettingsStateBackup = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor))
							{
								try
								{
									// The previous stop watchdog is cancelled, and the shared
									// watchdog is reset when it is missing or still cancelling.
									_Handle_m_processor_MergePartsProcessorStoppedWatchDog?.CancelAsync();

									if(AsyncAwaitHelper.WatchDog == null || AsyncAwaitHelper.WatchDog.CancellationPending)
									{
										AsyncAwaitHelper.ResetWatchDogNowAfterEverythingStoppedAfterCancellation();
									}


									// Removing the handler before adding it keeps exactly one
									// subscription from this control.
									AsyncAwaitHelper.OnIsRunningChanged -= AsyncAwaitHelper_OnIsRunningChanged;
									AsyncAwaitHelper.OnIsRunningChanged += AsyncAwaitHelper_OnIsRunningChanged;

									ProcessorAsyncSettings.ShowBusyControlWhileRunning = false;

									using var localShowManualBusyControlTrueUsing = AsyncAwaitHelper.CreateTemporarySetRunning();
									{
										// Async execution is switched off when the command line
										// contains either switch, compared in lower case.
										AsyncAwaitHelper.AsyncEnabled =
											!System.Environment.CommandLine.ToLowerInvariant().Contains("/MergePartsWithoutThread".ToLowerInvariant()) &&
											!System.Environment.CommandLine.ToLowerInvariant().Contains("/MergePartsSingleThreaded".ToLowerInvariant())
											;

										AsyncAwaitHelper.ToggleGuiEvenIfAsyncDisabled = true;
										// MergePartsHelper12 and Run execute inside callFuncAsync;
										// the returned run id is handed to the stop handler.
										await AsyncAwaitHelper.callFuncAsync(() =>
										{
											MergePartsHelper12();

											//! Crucial !! For this to work, the executing ProcessorControl's Jaw object must be clone (e.g. "m_jaw = m_jaw.Clone() ") or the jaw referenced by Mergeprocessor must have been newly created
											//just don't use the same jaw to execute without a restart
											myMergeRunId = m_processor.Run();

										}).ConfigureAwait(true);

										await Handle_m_processor_MergePartsProcessorStopped(m_processor, myMergeRunId).ConfigureAwait(true);

										// After the stop handler, a missing helper or watchdog or
										// any pending cancellation is turned into
										// UserBreakException.
										if (m_processor == null || AsyncAwaitHelper == null || AsyncAwaitHelper.CancellationPending == true || AsyncAwaitHelper.WatchDog == null || AsyncAwaitHelper.WatchDog.CancellationPending)
										{
											throw new UserBreakException();
										}
										// Ends the temporary running state before the buttons are
										// refreshed.
										localShowManualBusyControlTrueUsing.Dispose();
										updateButtonState();

									}
								}
								catch (UserBreakException)
								{
									// The break is rethrown when the helper is gone or Rejected is
									// true; otherwise the caller gets RETRY.
									if (AsyncAwaitHelper == null || AsyncAwaitHelper.Rejected == true)
									{
										throw;
									}
									else
									{
										return RetVal.RETRY;
									}
								}
								finally
								{
									// AsyncEnabled is set back to true here, so the command-line
									// switches affect only this run.
									if (AsyncAwaitHelper != null)
									{
										AsyncAwaitHelper.OnIsRunningChanged -= AsyncAwaitHelper_OnIsRunningChanged;
										AsyncAwaitHelper.AsyncEnabled = true;
									}
								}
							}
						}
					}
				}
			}

			updateButtonState();


			return RetVal.OK;
		}

		/// <summary>
		/// Does not call Run; it reuses myMergeRunId from an earlier run. Only UserBreakException
		/// is caught, so other exceptions leave this async void method.
		/// </summary>
		private async void startAsyncNoResult()
		{
			try
			{
				if (m_processor == null)
				{
					return;
				}

				// The hourglass, antagonist visualization lock and jaw movement lock stay held
				// until the stop handler completes.
				using (HourGlassHolder hourGlassHolder = new HourGlassHolder())
				using (var distanceToAntagonistVisualizationLock = new DistanceToAntagonistVisualizationLock(true))
				using (var jawMovementLock = new JawMovementLock())
				{
					MergePartsHelper12();

					foreach (var tooth in m_processor.ApplicableTeeth)
					{
						foreach (var part in tooth.GetAllPartsByType(ToothPartTypeCollection.MergedParts))
						{
							if (!part.SaveFileForProductionDisabledForThisPart)
							{
								int? savePending = part.GetMeshData_Int("SaveModifiedPartsToOutputFilePending");
								// A missing value counts as 0 and is left alone; only negative
								// markers become 1. Example: -1 becomes 1, while null or 0 stays
								// unchanged.
								if (savePending.GetValueOrDefault(0) < 0)
								{
									part.SetMeshData_Int("SaveModifiedPartsToOutputFilePending", 1);
								}
							}
						}
					}
					// Asks the accept step to save all existing parts again.
					requireResaveAllExistingPartsInAcceptAsync = true;

					await Handle_m_processor_MergePartsProcessorStopped(m_processor, myMergeRunId).ConfigureAwait(true);

					// Same cancellation test as in startAsync; the resulting exception is
					// swallowed below.
					if (m_processor == null || AsyncAwaitHelper == null || AsyncAwaitHelper.CancellationPending == true || AsyncAwaitHelper.WatchDog == null || AsyncAwaitHelper.WatchDog.CancellationPending)
					{
						throw new UserBreakException();
					}
					updateButtonState();
				}
			}
			catch (UserBreakException)
			{
				//we expect there to sometimes be an userbreak exception here
			}

		}

	}
}
