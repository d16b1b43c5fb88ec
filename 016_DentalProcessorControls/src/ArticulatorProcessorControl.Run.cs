/*
 * Runs two steps of the articulator control: checking and removing intersections between the jaw
 * scan data, and running the selected articulator movements.
 * RemoveRestorationErrorIfArticulatorMode first measures the intrusion with a preparatory
 * processor call. Using thresholds and, when visible, user dialogs, it then applies the removal,
 * hands off to a scan data editor or gives up, and keeps the outcome in
 * m_RemoveIntersectionsBetweenJawScanData_Result for later calls. Run checks the processor, pushes
 * the UI selections into it, hides scene objects, runs the movements asynchronously and restores
 * the scene afterwards. Both methods share the processor, the async helper and the false color bar
 * panel, whose checkbox state they toggle and restore.
 */
using DentalBaseDotNet;
using static DentalBaseDotNet.AsyncOperationWatchDog;
using static DentalHelperLib.AsyncAwaitHelper;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessors;
using DentalProcessors.Models.Articulator;
using DentalProcessors.Models.Interface.Articulator;
using DentalProcessors.ViewModels;
using welnodor.Maintenance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using static System.Net.Mime.MediaTypeNames;

namespace DentalProcessorControls
{
  public partial class ArticulatorProcessorControl : IProcessorControl, ISelfTest, IAcceptedOrRejected, IArticulatorProcessorControl
  {
    /// <summary>
    /// Returns null when the step is skipped, when a still valid earlier result is kept, or when an
    /// unexpected exception was reported. Returns true when a fresh result was stored and the
    /// articulator may continue. Returns false when the intrusion is too deep, when a failed
    /// removal was not accepted, when the user declined the articulator, or when a scan data editor
    /// was chosen as the next processor.
    /// </summary>
    private async Task<bool?> RemoveRestorationErrorIfArticulatorMode()
    {
      // skip if not necessary for processor or not supported
      if (m_processor.CheckForIntersectionsUnecesarry || !ApplicationSettings.ArticulatorSupportRemoveIntersections)
      {
        return null;
      }

      try
      {
        // Cancellation is allowed only while this method runs; the finally block turns it off
        // again, also after the early returns.
        asyncHelperControl.CanBeCanceled = true;
        // The check is redone unless an earlier result exists that is a real (not simulated)
        // removal whose success flag is true or unset, in visible mode. Otherwise that cached
        // result is kept and control falls through to the final return null.
        if (m_RemoveIntersectionsBetweenJawScanData_Result == null || !m_RemoveIntersectionsBetweenJawScanData_Result.IntersectionRemovalSuccess.GetValueOrDefault(true) || m_RemoveIntersectionsBetweenJawScanData_Result.SimulationOnly || m_processor.InvisibleMode)
        {
          // The earlier result's deformations are undone on the meshes before it is disposed and
          // cleared, so the new check does not build on a stale result.
          if (m_RemoveIntersectionsBetweenJawScanData_Result != null)
          {
            // if there was an earlier result than revert it
            m_RemoveIntersectionsBetweenJawScanData_Result.UndoDeformationsOnMeshes();
            m_RemoveIntersectionsBetweenJawScanData_Result.Dispose();
            m_RemoveIntersectionsBetweenJawScanData_Result = null;
          }
          // Hides the false color bar of a previous run until the new result decides whether it is
          // shown again.
          if (panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible)
          {
            panel_anatomicDistanceFalseColorBar.Visibility = Visibility.Hidden;
          }

          using TemporarySetLabel temporarySetLabel = new(AsyncAwaitHelper.WatchDog, ConfigBase.Translation["Articulator.CheckIntersections"]);
          using HourGlassHolder hourGlassHolder = new(!m_processor.InvisibleMode);


          // This call sets both measure_distance and prepare_deformation, and its result drives
          // every decision below. The later call with both flags false is made only once removal
          // has been chosen.
          RemoveIntersectionsBetweenJawScanData_Result remove_intersection_check_result = await asyncHelper.callFuncAsync(() => m_processor.RemoveIntersectionsBetweenJawScanData(measure_distance: true, prepare_deformation: true, asyncHelper.WatchDog));

          if (remove_intersection_check_result != null)
          {
            // this can happen now if the intersections are too high and there is no chance to resolve it 
            bool is_too_deep_to_attempt_removal = remove_intersection_check_result.IntersectionMaxArticulatorIntrusionDuringSimulationOrAfterFix.HasValue
              && !double.IsNaN(remove_intersection_check_result.IntersectionMaxArticulatorIntrusionDuringSimulationOrAfterFix.Value)
              && remove_intersection_check_result.IntersectionMaxArticulatorIntrusionDuringSimulationOrAfterFix.Value < (-ApplicationSettings.ThresholdDistanceBetweenJaws);

            // Removal is considered only when the deformation exceeds the ignore-too-low setting
            // or the intrusion is too deep. For example, with ThresholdDistanceBetweenJaws 0.1 an
            // intrusion of -0.15 lies below -0.1 and counts as too deep, even for a small
            // deformation. A missing or NaN intrusion never counts as too deep. Any other result
            // is stored directly and true is returned.
            if (remove_intersection_check_result.IntersectionMaxDeformation.HasValue 
              && (remove_intersection_check_result.IntersectionMaxDeformation.Value > ApplicationSettings.ArticulatorRemoveIntersectionsFromJawsIgnoreTooLowValue || is_too_deep_to_attempt_removal))
            {
              // Deformations above the cancel setting are not attempted. Every path in this branch
              // returns false without storing the result in the field.
              if (remove_intersection_check_result.IntersectionMaxDeformation.Value > ApplicationSettings.ArticulatorRemoveIntersectionsFromJawsCancelBecauseTooHighValue)
              {                
                SolverenAppInfo.StatisticsLogUsage("ArticulatorRemoveIntersectionsFromJaws.TooHighValue");
                if (m_processor.InvisibleMode)
                {
                  // Invisible mode gives up without showing any dialog.
                  return false;
                }
                if (m_processor.AutoArticulatorMode)
                {
                  // The code treats answer 1 as the second option (edit scan data); any other
                  // answer is logged as skipping the articulator.
                  List<MultiMessageBoxItemData> options_articulatorFailedTooDeep = new()
                  {                    
                    new MultiMessageBoxItemData(ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.Skip"], ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.Description"], ConfigBase.Icon["NoArticulator.Icon"]),
                    new MultiMessageBoxItemData(ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.EditScandata"], ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.EditScandata.Description"], ConfigBase.Icon["DentalProcessors.ScanDataEditProcessorWhite"]),
                  };

                  SolverenAppInfo.StatisticsLogUsage("ArticulatorRemoveIntersectionsFromJaws.AutoArticulatorModeAsksUserBecauseTooDeep");
                  int continueWithArticulatorQuestion = MultiMessageBox.Show(ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator", Math.Round(remove_intersection_check_result.IntersectionMaxDeformation.Value, digits: 3)), customButtonTexts: options_articulatorFailedTooDeep);
                  if (continueWithArticulatorQuestion == 1)
                  {
                    // Continue with ScanDataEdit
                    SolverenAppInfo.StatisticsLogUsage("ArticulatorRemoveIntersectionsFromJaws.AutoArticulatorModeAsksUserBecauseTooDeep.ContinueWithScanDataEditor");
                    if (!m_processor.InvisibleMode)
                    {
                      // The large and the helper markers are added to the scene, the result is
                      // parked on the jaw in TmpRemoveIntersectionsResults, and
                      // NextProcessorOverride selects the scan data edit processor that runs next.
                      remove_intersection_check_result.CreateIntersectionMarker(GetScene(), isHelperMarker: false);  // big
                      remove_intersection_check_result.CreateIntersectionMarker(GetScene(), isHelperMarker: true);   // small
                    }
                    GetJaw().TmpRemoveIntersectionsResults = remove_intersection_check_result;
                    NextProcessorOverride = ScanDataEditProcessor.GetBestScanDataEditProcessorTypeForCurrentProject(GetJaw());
                  }
                  else
                  {
                    // Articulator not possible at all
                    SolverenAppInfo.StatisticsLogUsage("ArticulatorRemoveIntersectionsFromJaws.AutoArticulatorModeAsksUserBecauseTooDeep.Ignore");
                  }
                }
                else
                {
                  // logging as this with negative outcome should not happen
                  SolverenAppInfo.StatisticsLogUsage("ArticulatorRemoveIntersectionsFromJaws.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulatorFailed");
                  // Outside auto mode the user only gets a message with a single button; false
                  // follows regardless.
                  MultiMessageBox.Show(ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator", Math.Round(remove_intersection_check_result.IntersectionMaxDeformation.Value, digits: 3)), customButtonTexts: new string[1] { "JawIntrusionDistanceRemovalNotPossible.DontUseArticulator" });
                }
                return false;
              }

              // this is what we mostly expect to happen
              SolverenAppInfo.StatisticsLogUsage("ArticulatorRemoveIntersectionsFromJaws.NotTooHighValue");
              // In Auto Articulator mode use "remove artificial intrusions" without asking.
              int questionResult = (m_processor.AutoArticulatorMode || remove_intersection_check_result.IntersectionMaxDeformation.Value < ApplicationSettings.ThresholdDistanceBetweenJaws)
                ? 0 
                : MultiMessageBox.Show(ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalWarningQuestion", Math.Round(remove_intersection_check_result.IntersectionMaxDeformation.Value, digits: 3)), new string[2]
                {
                  "RemoveJawIntrusion",
                  "DontRemoveJawIntrusionShowOtherOptions"
                });
              if (questionResult == 0)
              {
                // remove artificial intrusion
                SolverenAppInfo.StatisticsLogUsage("ArticulatorRemoveIntersectionsFromJaws.Executing");
                ErrorReporting.AddSessionEvent("ArticulatorRemoveIntersectionsFromJaws.Executing");
                using TemporarySetLabel setLabelArticulation = new(AsyncAwaitHelper.WatchDog, ConfigBase.Translation["Articulator.RemoveIntersections"]);
                // Second call, with both flags false, made only when questionResult is 0.
                RemoveIntersectionsBetweenJawScanData_Result correction_result = await asyncHelper.callFuncAsync(() => m_processor.RemoveIntersectionsBetweenJawScanData(measure_distance: false, prepare_deformation: false, asyncHelper.WatchDog));
                SolverenAppInfo.StatisticsLogUsage("ArticulatorRemoveIntersectionsFromJaws.ExecutingDone");
                ErrorReporting.AddSessionEvent("ArticulatorRemoveIntersectionsFromJaws.ExecutingDone");
                // A correction with a positive maximum deformation replaces the check result,
                // which is disposed. A correction with zero or no deformation is undone and
                // dropped, so the check result stays. A null correction also leaves the check
                // result in place.
                if (correction_result != null && correction_result.IntersectionMaxDeformation.GetValueOrDefault(0.0) > 0.0)
                {
                  // use the applied correction result from now on
                  remove_intersection_check_result.Dispose();
                  remove_intersection_check_result = correction_result;
                }
                else if (correction_result != null)
                {
                  // nothing was corrected, revert it
                  correction_result.UndoDeformationsOnMeshes();
                  correction_result.Dispose();
                }
              }

              if (remove_intersection_check_result != null)
              {
                // A successful removal below the visualization threshold is stored without markers
                // or color bar, keeping its deformations. Here a missing success flag counts as
                // failure, unlike the test at the top of the method, where it counts as success.
                if (remove_intersection_check_result.IntersectionRemovalSuccess.GetValueOrDefault(false) && remove_intersection_check_result.IntersectionMaxDeformation.Value < ApplicationSettings.ArticulatorSupportRemoveIntersectionsIgnoreDistanceVisualizationThreshold)
                {
                  // value to small and success -> ignore
                  m_RemoveIntersectionsBetweenJawScanData_Result = remove_intersection_check_result;
                  // we don't want to see the result we want to work with it, as it will remove the intersections in the case remove_intersection_check_result.IntersectionMaxDeformation.Value is to small
                }
                else
                {
                  // visalize 
                  GetScene().EnforceDrawNow();

                  // outcome: intersections or too high distance -> show user info
                  if (!m_processor.InvisibleMode)
                  {
                    // Markers are created only in visible mode; the panel below depends on whether
                    // any markers exist.
                    remove_intersection_check_result.CreateIntersectionMarker(GetScene(), isHelperMarker: false);  // big
                    remove_intersection_check_result.CreateIntersectionMarker(GetScene(), isHelperMarker: true);   // small
                  }

                  // The header text reflects the outcome: a real successful removal, no known
                  // remaining distance, or a reported remaining distance shown beside the
                  // deformation. All values are rounded to three digits.
                  if (remove_intersection_check_result.IntersectionMarkersCreated.Length != 0)
                  {
                    // add color bar help indicator  
                    if (!remove_intersection_check_result.SimulationOnly && remove_intersection_check_result.IntersectionRemovalSuccess.GetValueOrDefault(false))
                    {
                      JawIntrusionInfoText.Text = ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalFalseColorBarHeaderOnSuccess", Math.Round(remove_intersection_check_result.IntersectionMaxDeformation.Value, digits: 3));
                    }
                    else
                    if (!remove_intersection_check_result.IntersectionRemovalFailedRemainingDistance.HasValue)
                    {
                      JawIntrusionInfoText.Text = ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalFalseColorBarHeaderIfNotDone", Math.Round(remove_intersection_check_result.IntersectionMaxDeformation.Value, digits: 3));
                    }
                    else
                    {
                      JawIntrusionInfoText.Text = ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalFalseColorBarHeaderIfErrorRemaining", Math.Round(remove_intersection_check_result.IntersectionMaxDeformation.Value, digits: 3), Math.Round(remove_intersection_check_result.IntersectionRemovalFailedRemainingDistance.Value, digits: 3));
                    }
                    // The panel is shown, the color bar scaled to the configured maximum distance,
                    // and its checkbox checked.
                    panel_anatomicDistanceFalseColorBar.Visibility = Visibility.Visible;
                    anatomicDistanceFalseColorBar.MaxValue = ApplicationSettings.ArticulatorSupportRemoveIntersectionsMaxDistanceVisualization;
                    cb_anatomicDistanceFalseColorBar.IsChecked = true;
                  }
                  else
                  {
                    panel_anatomicDistanceFalseColorBar.Visibility = Visibility.Hidden;
                  }

                  if (questionResult == 0)
                  {
                    // The result is stored before the failure test, so it stays in the field even
                    // when one of the early returns below is taken.
                    m_RemoveIntersectionsBetweenJawScanData_Result = remove_intersection_check_result; // remove_intersection_check_result != null
                    // A failed removal is tolerated up to the larger of the ignore-failed setting
                    // and the jaw distance threshold, raised further by the auto mode setting. For
                    // example, settings 0.05, 0.1 and auto 0.2 give 0.1 normally and 0.2 in auto
                    // mode.
                    double deformation_threshold_for_failed_removals = Math.Max(ApplicationSettings.ArticulatorRemoveIntersectionsFromJawsIgnoreFailedProblemsValue, ApplicationSettings.ThresholdDistanceBetweenJaws);
                    if (m_processor.AutoArticulatorMode)
                    {
                      deformation_threshold_for_failed_removals = Math.Max(ApplicationSettings.ArticulatorRemoveIntersectionsFromJawsIgnoreFailedProblemsValueAutoArticulatorMode, deformation_threshold_for_failed_removals);
                    }
                    // A real removal whose success flag is false or unset and whose deformation
                    // exceeds that threshold counts as failed.
                    if (!remove_intersection_check_result.SimulationOnly && !remove_intersection_check_result.IntersectionRemovalSuccess.GetValueOrDefault(false)
                      && remove_intersection_check_result.IntersectionMaxDeformation.HasValue && remove_intersection_check_result.IntersectionMaxDeformation.Value > deformation_threshold_for_failed_removals)
                    {
                      // remove intersection failed
                      SolverenAppInfo.StatisticsLogUsage("ArticulatorRemoveIntersectionsFromJaws.ExecutingDoneButFailed");
                      ErrorReporting.AddSessionEvent("ArticulatorRemoveIntersectionsFromJaws.ExecutingDoneButFailed");
                      if (m_processor.InvisibleMode)
                      {
                        return false;
                      }
                      if (m_processor.AutoArticulatorMode)
                      {
                        // Option 0 uses the articulator anyway and falls through to return true,
                        // as does any answer other than 1 or 2. Option 1 returns false. Option 2
                        // hands the result to the jaw for scan data editing and returns false.
                        List<MultiMessageBoxItemData> options_articulatorOnTooHigh = new()
                        {
                          new MultiMessageBoxItemData(ConfigBase.Translation["JawIntrusionDistanceRemovalFailedArticulator.UseArticulatorAnyway"], ConfigBase.Translation["JawIntrusionDistanceRemovalFailedArticulator.UseArticulatorAnyway.Description"], ConfigBase.Icon["ActionButton.Articulator.Icon"]),                     
                          new MultiMessageBoxItemData(ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.Skip"], ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.Description"], ConfigBase.Icon["NoArticulator.Icon"]),
                          new MultiMessageBoxItemData(ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.EditScandata"], ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.EditScandata.Description"], ConfigBase.Icon["DentalProcessors.ScanDataEditProcessorWhite"]),
                       };

                        int continueWithArticulatorQuestion = MultiMessageBox.Show(ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalFailedArticulator", Math.Round(remove_intersection_check_result.IntersectionMaxDeformation.Value, digits: 3)), customButtonTexts: options_articulatorOnTooHigh);
                        if (continueWithArticulatorQuestion == 1)
                        {
                          // Articulator not possible at all
                          return false;
                        }
                        else 
                        if (continueWithArticulatorQuestion == 2)
                        {
                          // Continue with ScanDataEdit
                          if (!m_processor.InvisibleMode)
                          {
                            remove_intersection_check_result.CreateIntersectionMarker(GetScene(), isHelperMarker: false);  // big
                            remove_intersection_check_result.CreateIntersectionMarker(GetScene(), isHelperMarker: true);   // small
                          }
                          GetJaw().TmpRemoveIntersectionsResults = remove_intersection_check_result;
                          NextProcessorOverride = ScanDataEditProcessor.GetBestScanDataEditProcessorTypeForCurrentProject(GetJaw());
                          return false;
                        }
                        // otherwise use the articulator anyway
                      }
                      else 
                      if (MultiMessageBox.Show(ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalFailedArticulator", Math.Round(remove_intersection_check_result.IntersectionMaxDeformation.Value, digits: 3)), new string[2]
                      {
                          "JawIntrusionDistanceRemovalFailedArticulator.UseArticulatorAnyway",
                          "JawIntrusionDistanceRemovalNotPossible.DontUseArticulator",
                      }) == 1)
                      {
                        // Answer 1 declines the articulator: the result stays stored, but Accept
                        // and the Run button are disabled before false is returned.
                        m_RemoveIntersectionsBetweenJawScanData_Result = remove_intersection_check_result;
                        AcceptEnabled = false; // because we asked the user
                        RunButton.IsEnabled = false;
                        return false;
                      }
                    }
                    else if(!remove_intersection_check_result.SimulationOnly)
                    {
                      // A successful real removal is only logged and recorded as a session event;
                      // the result was already stored above.
                      SolverenAppInfo.StatisticsLogUsage("ArticulatorRemoveIntersectionsFromJaws.ExecutingDoneWithSuccess");
                      ErrorReporting.AddSessionEvent("ArticulatorRemoveIntersectionsFromJaws.ExecutingDoneWithSuccess");
                    }
                  }
                  else if (questionResult == 2)
                  {
                    // A dialog answer of 2 is handled like a refusal: the result is kept, Accept
                    // and Run are disabled, and false is returned.
                    m_RemoveIntersectionsBetweenJawScanData_Result = remove_intersection_check_result;
                    AcceptEnabled = false; // because we asked the user
                    RunButton.IsEnabled = false;
                    return false;
                  }
                }
              }
            }            
          }

          // Reached when no removal was needed, when the removal worked or its failure was
          // accepted, or when the user chose not to remove the intrusion (answer 1). The result is
          // stored for later calls.
          m_RemoveIntersectionsBetweenJawScanData_Result = remove_intersection_check_result;
          return true;
        }
      }
      catch (UserBreakException)
      {
        // User cancellation propagates to the caller; any other exception is reported and ends in
        // the null return below.
        throw;
      }
      catch (Exception exc)
      {
        // The exception is wrapped with a fixed message and reported with false as its second
        // argument.
        ErrorReporting.HandleException(new Exception("ArticulatorRemoveIntersections crash", exc), false);
      }
      finally
      {
        if (m_processor != null)  // only if processor is valid
        {
          // Besides turning cancellation off, the checkbox handler is called with null sender and
          // arguments, so the color display follows the checkbox state this method left behind.
          asyncHelperControl.CanBeCanceled = false;
          cb_anatomicDistanceFalseColorBar_CheckedChanged(null, null);
        }
      }

      return null;
    }

    /// <summary>
    /// Throws when there is no processor or no loaded articulator. Accept runs at the end only if
    /// AcceptPending is still set after the run. The using declarations below last until the method
    /// ends, so the status label and running state are still active while Accept runs.
    /// </summary>
    public async Task Run()
    {
      if (m_processor == null)
      {
        throw new Exception("Run() called without processor");
      }
      if (!m_processor.IsArticulatorLoaded)
      {
        throw new Exception("Run() called without IsArticulatorLoaded");
      }

      // make sure that the slider timer is not active (to deactivate any errors)
      if (m_Timer != null)
      {
        m_Timer.Stop();
      }

      CloseInfluencingToothPopup();
      // update settings for moving the lower jaw in articulation mode
      m_processor.setMoveLowerJaw(lbItemMoveLowerJaw.IsSelected);
      _lastRunMoveLowerJaw = lbItemMoveLowerJaw.IsSelected;

      // The simulation ignore settings are applied before the articulation lists are updated and
      // the movements run.
      SetIgnoreModelAttachmentsInSimulation();
      SetIgnoredFeatureLabelsInSimulation();

      // The articulation lists come from the tooth selection control when it exists; otherwise
      // they are built from the selection and handed to the processor.
      if (toothselection != null)
      {
        toothselection.ActualizeArticulationLists();
      }
      else
      {
        ChangeTeethListsBySelectionAndProvideItToProcessor();
      }

      // Remembers a checked false color display so it can be unchecked during execution and
      // checked again in finally. It stays null when the panel is hidden or unchecked, and then
      // nothing is restored.
      bool? wasActiveAnacheck = null;
      if (panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible)
      {
        if (cb_anatomicDistanceFalseColorBar.IsChecked.GetValueOrDefault(false))
        {
          wasActiveAnacheck = cb_anatomicDistanceFalseColorBar.IsChecked;
          // deactivate thhe ana check during the execution, so that the inacurrency where the removal works best is visualized while executing
          cb_anatomicDistanceFalseColorBar.IsChecked = false;
        }        
      }

      using TemporarySetLabel setLabelArticulation = new(AsyncAwaitHelper.WatchDog, ConfigBase.Translation["Articulator.StatuslabelExecutingMovements"]);
      using TemporarySetRunning temporarySetRunning = asyncHelper.CreateTemporarySetRunning();
      try
      {
        if (m_processor != null)
        {
          // Earlier temporary results and transformations are cleared, and the parts are matched
          // to the tooth selection, before any movement runs.
          m_processor.clearTemporaryArticulatorResults();
          m_processor.ClearArticulationTransformations();
          m_processor.UpdateArticulatorJawAndRestorationPartsToToothSelection();
          // Part visibilities change only in visible re-autoarticulator mode, while the finally
          // block restores the flags in re-autoarticulator mode regardless of visibility.
          if(!m_processor.InvisibleMode && m_processor.IsReAutoarticulatorMode)
          {
            SetPartVisibilities();
          }
          // HideObjects is paired with UnhideObjects in finally, so the objects come back even
          // when the run throws.
          HideObjects();
          // Each movement passes its slider value only when its radio button is checked; unchecked
          // ones pass null. For example, with only protrusion checked, the protrusion length and
          // three nulls are passed.
          List<ArticulatorMovementType> movementsResult = await RunWithoutUnecesarrySwitchBackToUIThread(radioButtonProtrusion.IsChecked.GetValueOrDefault() ? ProtrusionRunLengthSlider.Value : null, radioButtonLaterotrusionR.IsChecked.GetValueOrDefault() ? LaterotrusionRightRunLengthSlider.Value : null, radioButtonLaterotrusionL.IsChecked.GetValueOrDefault() ? LaterotrusionLeftRunLengthSlider.Value : null, radioButtonRetrusion.IsChecked.GetValueOrDefault() ? RetrusionRunLengthSlider.Value : null);
          // Accept is enabled only when at least one movement came back. ArticulatorRan and the
          // stored slider values are set even for an empty list.
          if (movementsResult.Count > 0)
          {
            AcceptEnabled = true;
          }
          ArticulatorRan = true;
          StoreSliderValues();
          // The processor is checked again after the await; returning here skips the accept at the
          // end, while finally still runs.
          if (m_processor == null)
          {
            return;
          }
        }
        else
        {
          return;
        }
      }
      catch (ToothProcessorException ex)
      {
        foreach (string reason in ex.Reasons)
        {
          // Each reason is shown in its own message box before the processor's exception state is
          // reset. Clearing AcceptPending in every catch keeps the final Accept from running after
          // a failure.
          SolverenMessageBox.Show(reason);
        }
        ((IProcessor)m_processor).ProcessorExceptionReset();
        AcceptPending = false;
      }
      catch (UserBreakException)
      {
        // Cancellation clears AcceptPending and is passed on to the caller after finally restores
        // the scene.
        AcceptPending = false;
        throw;
      }
      catch (Exception ex_)
      {
        // The exception is reported with !cancelled as its second argument, and the user sees
        // either the cancellation message or the error text.
        ErrorReporting.HandleException(ex_, !cancelled);
        if (cancelled)
        {
          SolverenMessageBox.Show(ConfigBase.Translation["Articulator.CancelledDuringExecutionMessage"]);
        }
        else
        {
          SolverenMessageBox.Show(ConfigBase.Translation["Articulator.ErrorDuringExecution"] + " ErrorMessage:" + ex_.Message);
        }
        AcceptPending = false;
      }
      finally
      {
        UnhideObjects();
        if (m_processor != null && m_processor.IsReAutoarticulatorMode)
        {
          // Restores what SetPartVisibilities and the run changed in re-autoarticulator mode.
          RestoreVisibilityFlags();
          RestoreTransparencyAndMouseColliderFlag();
        }

        // The remembered state is applied only if the panel is still visible after the run.
        if (wasActiveAnacheck.HasValue && panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible)
        {
          // activate thhe ana check ag before the execution, so that the inacurrency where the removal works best is visualized again (if there was an error at all...)
          cb_anatomicDistanceFalseColorBar.IsChecked = wasActiveAnacheck;
        }
      }

      if (AcceptPending)
      {
        // AcceptPending is cleared by every catch block, so this is reached with it set only after
        // a run that raised no error.
        Accept();
      }
    }
  }
}
