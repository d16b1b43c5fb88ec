/*
 * Part of the articulator processor control that checks whether the upper and lower jaw scans
 * intersect after articulation, can remove those intersections by deforming the meshes, and asks
 * the user how to continue when that fails or is too deep. AutoResolveCollisions returns true when
 * a result was stored and articulation may go on, false when the step is refused (possibly
 * redirecting to ScanDataEditProcessor), and null when nothing was decided. The model combo box
 * handler applies a newly chosen articulator and, when jaw-motion articulation is shown, undoes
 * any applied intersection removal and re-articulates. Both methods share
 * m_RemoveIntersectionsBetweenJawScanData_Result; disposing and clearing it in the handler makes
 * the next AutoResolveCollisions call search again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


using DentalHelperLib;
using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalData.Config;
using DentalProcessors;
using GalaSoft.MvvmLight.Command;
using System.Windows.Media.Media3D;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using AForge.Video.DirectShow;
using Point = System.Windows.Point;

namespace DentalProcessorControls
{
    public partial class ArticulatorProcessorControl : IProcessorControl, IAcceptedOrRejected
    {
        /// <summary>
        /// Tri-state result: true means r1 was stored and articulation can be accepted, false means
        /// refuse (the user declined, or NextProcessorOverride now points to the scan data editor),
        /// null means the feature is off, an applied result is reused, no collision result came
        /// back, or an exception other than UserBreakException was reported.
        /// </summary>
        private async Task<bool?> AutoResolveCollisions()
        {
            // With the feature switched off the method reports null so callers treat collision
            // handling as not applicable.
            if (!DentalData.Config.ApplicationSettings.ArticulatorSupportRemoveIntersections)
                return null;

            try
            {
                // Cancelation is enabled for the whole search and removal; the finally block turns
                // it off again on every exit path.
                asyncHelperControl.CanBeCanceled = true;
                // Reuse rule: a stored result that was really applied (not a simulation) and did
                // not fail is kept; IntersectionRemovalSuccess being null counts as not failed
                // because the test is != false.
                if (m_RemoveIntersectionsBetweenJawScanData_Result != null && m_RemoveIntersectionsBetweenJawScanData_Result.IntersectionRemovalSuccess != false && m_RemoveIntersectionsBetweenJawScanData_Result.SimulationOnly == false)
                    return null;

                // Any other stored result is disposed before a new search so at most one result is
                // held by the control.
                if (m_RemoveIntersectionsBetweenJawScanData_Result != null)
                {
                    m_RemoveIntersectionsBetweenJawScanData_Result.Dispose();
                    m_RemoveIntersectionsBetweenJawScanData_Result = null;
                }

                // The false color bar shows distances of the result just discarded, so it is
                // hidden until a new result provides markers.
                if (panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible)
                    panel_anatomicDistanceFalseColorBar.Visibility = Visibility.Hidden;


                using (new HourGlassHolder())
                {
                    StatusLabel.Content = ConfigBase.Translation["Articulator.CheckIntersections"];
                    StatusLabel.Visibility = System.Windows.Visibility.Visible;

                    // The collision search is awaited through asyncHelper, whose control was
                    // marked cancelable above; a null result skips all handling and ends with
                    // null.
                    RemoveIntersectionsBetweenJawScanData_Result r1 = await asyncHelper.callFuncAsync(() =>
                    {
                        return ((ArticulatorProcessor)m_processor).FindCollisionsResults(GetScene());
                    });
                    if (r1 != null)
                    {
                        // Articulator intrusion is recorded as a negative distance. Example: with
                        // ThresholdDistanceBetweenJaws 0.1, a value of -0.15 is below -0.1 and
                        // counts as intruding; a missing or NaN value never does.
                        bool intrudesArticulator = false;
                        if (r1.IntersectionMaxArticulatorIntrusionDuringSimulationOrAfterFix.HasValue && !double.IsNaN(r1.IntersectionMaxArticulatorIntrusionDuringSimulationOrAfterFix.Value) && r1.IntersectionMaxArticulatorIntrusionDuringSimulationOrAfterFix.Value < -ApplicationSettings.ThresholdDistanceBetweenJaws)
                        {
                            intrudesArticulator = true;
                        }

                        // Deformations at or under the ignore value are handled only if the jaws
                        // intrude the articulator; otherwise r1 goes straight to the store and
                        // return true at the end of the block.
                        if (r1.IntersectionMaxDeformation.HasValue && (r1.IntersectionMaxDeformation.Value > ApplicationSettings.ArticulatorRemoveIntersectionsFromJawsIgnoreTooLowValue || intrudesArticulator))
                        {
                            double distanceToDiscardIfTooHigh = ApplicationSettings.ArticulatorRemoveIntersectionsFromJawsCancelBecauseTooHighValue;

                            // Deeper than the cancel value, removal is not attempted at all and
                            // the method returns false whatever the user picks.
                            if (r1.IntersectionMaxDeformation.Value > distanceToDiscardIfTooHigh)
                            {
                                if (m_processor.AutoArticulatorMode)
                                {
                                    List<MultiMessageBoxItemData> buttons = new List<MultiMessageBoxItemData>();
                                    buttons.Add(new MultiMessageBoxItemData(ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.Skip"], ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.Description"], (ImageSource)ConfigBase.Icon["NoArticulator.Icon"]));
                                    buttons.Add(new MultiMessageBoxItemData(ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.EditScandata"], ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.EditScandata.Description"], (ImageSource)ConfigBase.Icon["DentalProcessors.ScanDataEditProcessorWhite"]));

                                    int ret = MultiMessageBox.Show(ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator", Math.Round(r1.IntersectionMaxDeformation.Value, 3)), buttons);

                                    // Index 1 is the second button (edit scan data); index 0 (skip
                                    // articulator) only refuses.
                                    if (ret == 1)
                                    {
                                        // Markers are built with both flag values so the scan data
                                        // editor can show the intersections; r1 is handed to the
                                        // jaw through TmpRemoveIntersectionsResults rather than
                                        // disposed.
                                        r1.CreateIntersectionMarker(this.GetScene(), false);
                                        r1.CreateIntersectionMarker(this.GetScene(), true);
                                        GetJaw().TmpRemoveIntersectionsResults = r1;
                                        NextProcessorOverride = typeof(ScanDataEditProcessor);
                                    }
                                }
                                else
                                {
                                    // Outside auto mode the user only gets an informational box
                                    // with a single button.
                                    string str = ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator", Math.Round(r1.IntersectionMaxDeformation.Value, 3));
                                    MultiMessageBox.Show(str,
                                        new[] { "JawIntrusionDistanceRemovalNotPossible.DontUseArticulator" });
                                }

                                return false;
                            }


                            RemoveIntersectionsBetweenJawScanData_Result r2 = null;
                            // Holds the dialog answer: 0 means run the removal, 1 (the second
                            // button) keeps r1 unchanged and only shows markers, 2 leads to the
                            // lock-out branch further down. In auto mode it stays 0, so removal
                            // always runs without asking.
                            int acceptWithBaseDeformationVersusAcceptRemovalResults = 0;

                            if (!this.m_processor.AutoArticulatorMode)
                            {
                                if (r1.IntersectionMaxDeformation.Value < ApplicationSettings.ThresholdDistanceBetweenJaws)
                                {
                                    // a bit like getting warning messages forever if the jaws arent' perfectly parallel and 0.1 mm is to small.
                                    // keep it basically just for spot checks.
                                    acceptWithBaseDeformationVersusAcceptRemovalResults = 0;
                                }
                                else
                                {
                                    // The question is only asked once the deformation reaches
                                    // ThresholdDistanceBetweenJaws, e.g. 0.25 with a threshold of
                                    // 0.1.
                                    string str = ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalWarningQuestion", Math.Round(r1.IntersectionMaxDeformation.Value, 3));
                                    acceptWithBaseDeformationVersusAcceptRemovalResults = MultiMessageBox.Show(str,
                                        new[] { "RemoveJawIntrusion", "DontRemoveJawIntrusionShowOtherOptions" });
                                }
                            }
                           


                            using (new HourGlassHolder())
                            {
                                if (acceptWithBaseDeformationVersusAcceptRemovalResults == 0)
                                {
                                    using (new HourGlassHolder())
                                    {
                                        StatusLabel.Content = ConfigBase.Translation["Articulator.RemoveIntersections"];
                                        // The removal result replaces r1 only if it reports a
                                        // positive deformation; a null result or a missing or zero
                                        // deformation is discarded and the search result r1 is
                                        // kept.
                                        r2 = await asyncHelper.callFuncAsync(() =>
                                        {
                                            return ((ArticulatorProcessor)m_processor).RemoveIntersectionsResults(GetScene());
                                        });
                                        if (r2 != null && r2.IntersectionMaxDeformation.GetValueOrDefault() > 0)
                                        {
                                            // The old search result is disposed before it is
                                            // replaced so its resources are released.
                                            r1.Dispose();
                                            r1 = r2;
                                        }
                                        else
                                        {
                                            r2?.Dispose();
                                        }
                                    }
                                }

                                if (r1 != null)
                                {
                                    // A successful removal below the visualization threshold is
                                    // stored quietly without markers or color bar and leads to
                                    // return true.
                                    if (r1.IntersectionRemovalSuccess == true && r1.IntersectionMaxDeformation.Value < ApplicationSettings.ArticulatorSupportRemoveIntersectionsIgnoreDistanceVisualizationThreshold)
                                    {
                                        m_RemoveIntersectionsBetweenJawScanData_Result = r1;
                                    }
                                    else
                                    {
                                        ((Viewer)GetScene()).EnforceDrawNow();
                                        // Markers are created right after a forced redraw so they
                                        // match what the viewer currently shows.
                                        r1.CreateIntersectionMarker(this.GetScene(), false);
                                        r1.CreateIntersectionMarker(this.GetScene(), true);
                                        // The color bar is only shown when markers exist; its
                                        // header picks one of three texts: removal applied,
                                        // removal not done (no remaining distance recorded), or
                                        // removal failed with a remaining distance.
                                        if (r1.IntersectionMarkersCreated.Length > 0)
                                        {
                                            if (r1.SimulationOnly == false && r1.IntersectionRemovalSuccess == true)
                                            {
                                                this.JawIntrusionInfoText.Text = ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalFalseColorBarHeaderOnSuccess", Math.Round(r1.IntersectionMaxDeformation.Value, 3));
                                            }
                                            else if (r1.IntersectionRemovalFailedRemainingDistance == null)
                                            {
                                                this.JawIntrusionInfoText.Text = ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalFalseColorBarHeaderIfNotDone", Math.Round(r1.IntersectionMaxDeformation.Value, 3));
                                            }
                                            else
                                            {
                                                this.JawIntrusionInfoText.Text = ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalFalseColorBarHeaderIfErrorRemaining", Math.Round(r1.IntersectionMaxDeformation.Value, 3), Math.Round(r1.IntersectionRemovalFailedRemainingDistance.Value, 3));
                                            }
                                            this.panel_anatomicDistanceFalseColorBar.Visibility = System.Windows.Visibility.Visible;
                                            // The bar scale is fixed by the visualization maximum
                                            // setting, independent of this result's deformation.
                                            anatomicDistanceFalseColorBar.MaxValue = ApplicationSettings.ArticulatorSupportRemoveIntersectionsMaxDistanceVisualization;
                                            this.cb_anatomicDistanceFalseColorBar.IsChecked = true;
                                        }
                                        else
                                        {
                                            panel_anatomicDistanceFalseColorBar.Visibility = Visibility.Hidden;
                                        }

                                        // Only the removal path (answer 0) checks for a failed
                                        // removal; answer 1 falls through to return true with the
                                        // markers visible.
                                        if (acceptWithBaseDeformationVersusAcceptRemovalResults == 0)
                                        {
                                            m_RemoveIntersectionsBetweenJawScanData_Result = r1;

                                            // The tolerated leftover is the larger of the two
                                            // settings, and in auto mode also at least its own
                                            // value. Example: 0.2 and 0.1 give 0.2; with an auto
                                            // mode value of 0.3 it becomes 0.3.
                                            double thresholdToProceed = Math.Max(ApplicationSettings.ArticulatorRemoveIntersectionsFromJawsIgnoreFailedProblemsValue, ApplicationSettings.ThresholdDistanceBetweenJaws);
                                            if (this.m_processor.AutoArticulatorMode)
                                            {
                                                thresholdToProceed = Math.Max(ApplicationSettings.ArticulatorRemoveIntersectionsFromJawsIgnoreFailedProblemsValueAutoArticulatorMode, thresholdToProceed);
                                            }


                                            // Only a real (not simulated) removal that did not
                                            // succeed, with a known deformation above that
                                            // tolerance, needs a decision.
                                            if (r1.SimulationOnly == false && r1.IntersectionRemovalSuccess != true && r1.IntersectionMaxDeformation != null && r1.IntersectionMaxDeformation.Value > thresholdToProceed)
                                            {
                                                if (m_processor.AutoArticulatorMode)
                                                {
                                                    List<MultiMessageBoxItemData> buttons = new List<MultiMessageBoxItemData>();
                                                    buttons.Add(new MultiMessageBoxItemData(ConfigBase.Translation["JawIntrusionDistanceRemovalFailedArticulator.UseArticulatorAnyway"], ConfigBase.Translation["JawIntrusionDistanceRemovalFailedArticulator.UseArticulatorAnyway.Description"], (ImageSource)ConfigBase.Icon["ActionButton.Articulator.Icon"]));
                                                    buttons.Add(new MultiMessageBoxItemData(ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.Skip"], ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.Description"], (ImageSource)ConfigBase.Icon["NoArticulator.Icon"]));
                                                    buttons.Add(new MultiMessageBoxItemData(ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.EditScandata"], ConfigBase.Translation["AutoArticulatorProcessor.JawIntrusionDistanceRemovalNotPossibleBecauseTooDeepArticulator.EditScandata.Description"], (ImageSource)ConfigBase.Icon["DentalProcessors.ScanDataEditProcessorWhite"]));

                                                    int ret = MultiMessageBox.Show(ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalFailedArticulator", Math.Round(r1.IntersectionMaxDeformation.Value, 3)), buttons);

                                                    // Button indices follow the list order: 0 uses the
                                                    // articulator anyway and falls through to return
                                                    // true, 1 skips the articulator, 2 hands over to the
                                                    // scan data editor.
                                                    if (ret == 1)
                                                    {
                                                        return false;  // "Refuse" / "Try again"
                                                    }
                                                    else if (ret == 2) // "skip articulation"
                                                    {
                                                        // As in the too-deep case, r1 is passed to the jaw
                                                        // for editing and is not disposed here.
                                                        r1.CreateIntersectionMarker(this.GetScene(), false);
                                                        r1.CreateIntersectionMarker(this.GetScene(), true);
                                                        GetJaw().TmpRemoveIntersectionsResults = r1;
                                                        NextProcessorOverride = typeof(ScanDataEditProcessor);
                                                        return false;  // "Refuse" / "Try again"
                                                    }
                                                }
                                                else
                                                {
                                                    string str = ConfigBase.Translation.StringFormat("JawIntrusionDistanceRemovalFailedArticulator", Math.Round(r1.IntersectionMaxDeformation.Value, 3));
                                                    // Index 0 uses the articulator anyway and continues
                                                    // to return true; index 1 is handled below.
                                                    int ret = MultiMessageBox.Show(str,
                                                                new[] { "JawIntrusionDistanceRemovalFailedArticulator.UseArticulatorAnyway", "JawIntrusionDistanceRemovalNotPossible.DontUseArticulator" });

                                                    if (ret == 1)
                                                    {
                                                        // The result is kept but Accept and Run are
                                                        // disabled, so the step cannot be confirmed or rerun
                                                        // until something re-enables them.
                                                        m_RemoveIntersectionsBetweenJawScanData_Result = r1;
                                                        AcceptEnabled = false;
                                                        this.RunButton.IsEnabled = false;

                                                        return false;  // "Refuse" / "Try again"
                                                    }
                                                }
                                            }
                                        }
                                        else if (acceptWithBaseDeformationVersusAcceptRemovalResults == 2)
                                        {
                                            // Answer 2 leads to the same lock-out as declining the
                                            // failed removal outside auto mode.
                                            m_RemoveIntersectionsBetweenJawScanData_Result = r1;
                                            AcceptEnabled = false;
                                            this.RunButton.IsEnabled = false;
                                            return false;  // "Refuse" / "Try again"
                                        }
                                    }
                                }
                            }
                        }

                        // Every path that is not refused ends here; r1 becomes the stored result,
                        // sometimes reassigning the same reference.
                        m_RemoveIntersectionsBetweenJawScanData_Result = r1;
                        return true;
                    }
                }
            }
            catch (UserBreakException ex)
            {
                // Cancelation by the user propagates to the caller, while all other exceptions are
                // reported and end in null.
                throw ex;
            }
            catch (Exception ex)
            {
                ErrorReporting.HandleException(new Exception("ArticulatorRemoveIntersections crash", ex), false);
            }
            finally
            {
                // Runs on every exit, including the early returns, but only while a processor is
                // still attached to the control.
                if (m_processor != null)
                {
                    this.StatusLabel.Content = "";
                    asyncHelperControl.CanBeCanceled = false;
                    // may have changed but the change handler was not called as it was called with null due to CanBeCanceled
                    // here we check it again right now to make sure, and not call on next loading while the animation is already finished
                    cb_anatomicDistanceFalseColorBar_CheckedChanged(null, null);
                }
            }

            // Reached when the search returned no result or a reported exception was swallowed.
            return null;
        }

        /// <summary>
        /// Reacts to a new articulator model; in auto mode only calls passing an
        /// AutoArticulatorProcessorControl as sender are honoured.
        /// </summary>
        private async void comboBoxArtiModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (m_processor == null || (m_processor.AutoArticulatorMode && !(sender is AutoArticulatorProcessorControl)))
                    return;

                // The helper planes tool stays only if its articulator type name equals the
                // selected item's text; otherwise, or if no type is known, it is disposed and the
                // checkbox binding is notified.
                if (_articulatorPlanesTool != null)
                {
                    bool hide = true;
                    string artiName;
                    if (_articulatorPlanesTool.GetArtiType(out artiName))
                    {
                        if (comboBoxArtiModel.SelectedItem != null && ((comboBoxArtiModel.SelectedItem as ComboBoxItem).Content.ToString()) == artiName)
                        {
                            hide = false;
                        }
                    }

                    if (hide)
                    {
                        _articulatorPlanesTool.Dispose();
                        _articulatorPlanesTool = null;
                        RaisePropertyChanged("ArticulatorShowHelperPlanesCheckbox");
                    }
                }

                // While this flag is set, jaw motion verification is held back. It is cleared
                // after the new model has been applied or the switch is cancelled; if an exception
                // escapes before then, it stays set.
                _delayOrIgnoreVerifyArtiSettingsFromJawMotionHasChanged = true;
                // The jaw-motion branch runs only when both the jaw-motion container and its undo
                // button are visible.
                if (jawMotionModelArticulationContainer.Visibility == Visibility.Visible && bJawMotionModelArticulationUndo.Visibility == Visibility.Visible)
                {
                    // The previous item is kept so the switch can be reverted if the user cancels.
                    object itmOldArti = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
                    // The new model is applied first so its settings, including the movement
                    // register matrix, can be read.
                    await UpdateArticulatorFromSelection(CorrectJawsButton);
                    ArticulatorSettings settings = ArticulatorParameters.getArticulatorSettings();
                    if (settings.MovementregisterToArticulatorTransformation == null)
                    {
                        string title = ConfigBase.Translation["Articulator.JawMotionArticulatorMatrixMissing.Title"];
                        string str = ConfigBase.Translation["Articulator.JawMotionArticulatorMatrixMissing.Description"];
                        List<MultiMessageBoxItemData> items = new List<MultiMessageBoxItemData>();
                        items.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Articulator.JawMotionArticulatorMatrixMissing.BestGuess.Title"], ConfigBase.Translation["Articulator.JawMotionArticulatorMatrixMissing.BestGuess.Description"], (ImageSource)ConfigBase.Icon["Ok.Icon"]));
                        items.Add(new MultiMessageBoxItemData(ConfigBase.Translation["Articulator.JawMotionArticulatorMatrixMissing.CancelSwitch.Title"], ConfigBase.Translation["Articulator.JawMotionArticulatorMatrixMissing.CancelSwitch.Description"], (ImageSource)ConfigBase.Icon["Cancel.Icon"]));
                        int ret = MultiMessageBox.Show(title, str, items);
                        // Any answer other than the first (best guess) cancels: the handler is
                        // detached while the old item is restored so the change does not re-enter
                        // here, then the old model is applied again.
                        if (ret != 0)
                        {
                            comboBoxArtiModel.SelectionChanged -= comboBoxArtiModel_SelectionChanged;
                            comboBoxArtiModel.SelectedItem = itmOldArti;
                            comboBoxArtiModel.SelectionChanged += comboBoxArtiModel_SelectionChanged;
                            await UpdateArticulatorFromSelection(CorrectJawsButton);
                            _delayOrIgnoreVerifyArtiSettingsFromJawMotionHasChanged = false;
                            return;
                        }
                    }

                    // Deformations from an earlier intersection removal are undone before
                    // re-articulating, and clearing the result makes the next
                    // AutoResolveCollisions call search again instead of reusing it.
                    if (m_RemoveIntersectionsBetweenJawScanData_Result != null)
                    {
                        m_RemoveIntersectionsBetweenJawScanData_Result.UndoDeformationsOnMeshes();
                        m_RemoveIntersectionsBetweenJawScanData_Result.Dispose();
                        m_RemoveIntersectionsBetweenJawScanData_Result = null;

                        if (panel_anatomicDistanceFalseColorBar.Visibility == Visibility.Visible)
                            panel_anatomicDistanceFalseColorBar.Visibility = Visibility.Hidden;
                    }

                    // Re-articulation uses the stored mark data and the movement register plane,
                    // or null when no register info exists.
                    m_processor.RearticulateFromJawMotion(_MarkDataFromJawMotion, _movementRegisterInfo?.Plane);
                    bJawMotionModelArticulationReapply.Visibility = Visibility.Hidden;
                    bJawMotionModelArticulationUndo.Visibility = Visibility.Visible;
                }

                // The selection is applied again with the real sender, on both the jaw-motion path
                // and the plain path.
                await UpdateArticulatorFromSelection(sender);

                // The flag is cleared before the verification call so that it is not held back
                // this time.
                _delayOrIgnoreVerifyArtiSettingsFromJawMotionHasChanged = false;
                UpdateArticulatorSettingsFromJawMotion();
            }
            catch (UserBreakException)
            {

            }
        }

    }
}
