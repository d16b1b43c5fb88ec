using DentalBaseDotNet;
using DentalConfig;
using DentalData;
using DentalGUIHelper;
using DentalHelperLib;
using DentalProcessorControls.Abutment;
using DentalProcessors;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using static DentalData.ConstructionParam;

namespace DentalProcessorControls
{
    public partial class AbutmentProcessorControl : IProcessorControl, IAngleEditToothPartCreator, DentalConfig.IUserControlRegistrationObserver, IAbutmentV2SliderHandler
    {
        /// <summary>
        /// Synchronize handling of tab change with Abutment / Emergence Profile Design
        /// </summary>
        private async void tabControl_SelectionChangedAsync(object sender, SelectionChangedEventArgs e)
        {
            if (m_processor == null || BaseWasDisposed || AsyncAwaitHelper == null)
                return;

            if (!m_IsPrepared)
                return;

            //bubbled down from designer (example per Unit-Test)
            if (e != null && e.OriginalSource != tabControl)
                return;

            //just in case bubbled to App-Object:
            if (e != null)
                e.Handled = true;

            //--> moved here after angleEditHelper change, to be sure buttons are unchecked in this case
            if (sender != angulatedScrewChannelMode_Clickable && sender != angulatedScrewChannelMode_Draggable)
            {
                //reset the screw editor
                this.suppressAngulatedScrewChannelMode_Unchecked = true;
                // The suppress flag stops the Unchecked handlers from reacting to this
                // programmatic reset. The reset is skipped when the screw channel toggles
                // themselves are the sender.
                ResetToggle(angulatedScrewChannelMode_Clickable);
                ResetToggle(angulatedScrewChannelMode_Draggable);
                this.suppressAngulatedScrewChannelMode_Unchecked = false;
            }

            //no PendingTooths for this action on purpose
            using (DentalBaseDotNet.HourGlassHolder hgh = new DentalBaseDotNet.HourGlassHolder())
            {
                //wait for the "normal" updates to happen
                this.ApplyPendingToothChanges_WaitForStop();
                // Pending tooth updates must finish first, so the tab-dependent settings below act
                // on settled parts.
                await ApplyPendingToothChanges();

                //catch these before IsInStickModeUpdateFromExistingParts for perf
                bool advancedWasSelected = tabAbutmentAdvanced.IsSelected;
                //-> can also be advanced
                bool abutmentWasSelected = tabAbutmentAdvanced.IsSelected || tabAbutmentTops.IsSelected;
                //-> can also be advanced
                bool emergenceWasSelected = tabAbutmentAdvanced.IsSelected || tabAbutmentBottoms.IsSelected;

                //check if we need to update + edit subtypes when going into emergence profile
                if (tabAbutmentBottoms.IsSelected)
                {
                    //Create new subtypes if needed and required
                    bool? isFreeformMaterialOfRightSubtype;
                    // The out value is assigned by the call before the right operand is read. If
                    // the call returns true, the out value is not tested.
                    if (CheckForFreeformedEmergenceProfiles(false, out isFreeformMaterialOfRightSubtype) || isFreeformMaterialOfRightSubtype.GetValueOrDefault(false))
                    {
                        List<Tooth> changedToothParts = CreateNecessaryEmergenceProfiles(true);
                        if (changedToothParts != null && changedToothParts.Count > 0)
                        {
                            foreach (Tooth tooth in changedToothParts)
                            {
                                // The freeform emergence part is removed and the tooth is queued,
                                // so the next ApplyPendingToothChanges rebuilds it.
                                tooth.RemovePartByType(ToothPartType.FreeformEmergence);
                                RegisterToothForUpdate(tooth);
                            }

                            //apply the changed tooth parts
                            await ApplyPendingToothChanges();
                        }
                    }
                    else if (this.tabAbutmentBottoms.Visibility == Visibility.Collapsed && tabAbutmentBottoms.IsSelected)
                    {
                        //jump back to advanced tab when the emergence profile tab is hidden
                        tabAbutmentAdvanced.IsSelected = true;
                        // The rest of the setup is skipped here. Selecting the advanced tab raises
                        // a new selection change that runs this handler again.
                        return;
                    }
                }

                //set the stick mode rendering per tab if it has parts to render
                if (advancedWasSelected | emergenceWasSelected)
                    IsInStickModeUpdateFromExistingParts();

                //hide distance to crown overall if disabled as those should render helplines all the time
                checkBoxVisualizeDistanceToCrown_CheckedChanged(this, new RoutedEventArgs());

                //Now set edit mode depending on the tab we select & disable visualization - selection colors should be enabled correctly here
                bool useAbutmentDistanceVisualization = false;
                foreach (Tooth tooth in m_processor.ApplicableTeeth)
                {
                    //Abutment EditInterface
                    AbutmentEditInterface abutmentEditInterface = tooth[ToothPartType.Abutment] as AbutmentEditInterface;
                    if (abutmentEditInterface != null)
                    {
                        abutmentEditInterface.IsEditEnabled = abutmentWasSelected;
                        abutmentEditInterface.DistanceVisualizationEnabled = abutmentWasSelected && checkBoxVisualizeAbutmentTops.IsChecked.GetValueOrDefault(false);
                        // A tooth that already targets an object for distance display also counts,
                        // even when its visualization is off.
                        if (abutmentEditInterface.DistanceVisualizationEnabled || abutmentEditInterface.VisualizeDistanceOnThisObject != null)
                            useAbutmentDistanceVisualization = true;
                    }

                    //EmergenceProfile EditInterface
                    EmergenceProfileEditInterface emergenceProfileEditInterface = tooth[ToothPartType.FreeformEmergence] as EmergenceProfileEditInterface;
                    if (emergenceProfileEditInterface != null)
                    {
                        // The emergence profile is editable on the emergence tab, or on a tooth
                        // without an abutment. On the advanced tab it is also editable, but only
                        // when the application setting allows it.
                        emergenceProfileEditInterface.IsEditEnabled = emergenceWasSelected && (tabAbutmentBottoms.IsSelected || tooth[ToothPartType.Abutment] == null || 
                          (Config.ApplicationSettings.EmergenceProfileAdvancedTabAllowEditWithAbutment && tabAbutmentAdvanced.IsSelected));

                        // Freeform is off when the gingiva checkbox is missing or unchecked. On a
                        // tooth with an abutment it is only available on the emergence tab.
                        emergenceProfileEditInterface.IsFreeformEnabled = boxModelateGingiva != null && boxModelateGingiva.IsChecked.GetValueOrDefault(false) && (tabAbutmentBottoms.IsSelected || tooth[ToothPartType.Abutment] == null);
                        emergenceProfileEditInterface.DistanceVisualizationEnabled = emergenceWasSelected && boxCloseToGingivaVisualize.IsChecked.GetValueOrDefault(false);
                        if (emergenceProfileEditInterface.DistanceVisualizationEnabled)
                            useAbutmentDistanceVisualization = true;

                        //use gingiva color in freeform mode
                        if (emergenceProfileEditInterface.IsFreeformEnabled)
                            ((ViewerObject)emergenceProfileEditInterface).RenderMaterial = Config.ColorParams.GetFreeformRenderMaterial(ToothPartType.FreeformEmergence);
                        else //continue to make sure this is reseted in next sessions
                            ((ViewerObject)emergenceProfileEditInterface).RenderMaterial = Config.ColorParams.GetRenderMaterial(ToothPartType.FreeformEmergence);
                    }

                    //hide axis when not in abutment mode
                    if (!advancedWasSelected)
                    {
                        //no axis when we don't do abutment advanced modifications
                        const AxisVisualizationType showAxisUI = AxisVisualizationType.ForUIMenu;
                        // Only the ForUIMenu bit is cleared; the other axis visualization flags
                        // stay as they are.
                        if ((tooth.AxisVisualization & showAxisUI) != 0)
                            tooth.AxisVisualization &= ~showAxisUI;
                    }
                }

                //set the distance visualization on antagonist (and disable, when no multiple visualization is required)
                if (advancedWasSelected && useAbutmentDistanceVisualization)
                    TemporaryDisableDistanceToAntagonist(true);
                else
                    TemporaryDisableDistanceToAntagonist(false);

                //Angle edit it turn off automatically if another teeth is selected
                if (Config.ApplicationSettings.AbutmentEditScrewChannelsWithArrows && this.m_angulatedScrewChannelEditor != null)
                    m_angulatedScrewChannelEditor.FinishAngleEditSession(this.m_processor.ApplicableTeeth);

                (GetScene() as Viewer).EnforceDrawNow();
            }
        }

        /// <summary>
        /// iterate the visible UI and save the new setting, update result etc.
        /// </summary>
        private async Task cbAbutmentDesign_SelectionChanged(ConstructionParam cp, double newValue, bool? previewModeForInteraction = null, bool forceBackupForUndoOfThisStep = false)
        {
            if (m_processor == null || GetScene() == null)
                return;

            //don't trigger update processing while updating UI
            bool dontUpdateVisualsNow = false;
            // A call that arrives while another parameter change is still running goes ahead, but
            // without redrawing. A call during value initialisation or undo/redo is dropped. A
            // nested call during undo/redo is also dropped, because the first condition excludes
            // it.
            if (this._cbAbutmentDesign_SelectionChangedRunning > 0 && !_reactingOnUndoRedo)
            {
                dontUpdateVisualsNow = true;
            }
            else if (this._cbAbutmentInitValuesIntoUIRunning > 0 || this._cbAbutmentDesign_SelectionChangedRunning > 0 || this._reactingOnUndoRedo)
            {
                return;
            }

            //now we are preparring the event
            ApplyPendingToothChanges_WaitForStop();

            //set value to use for less-asycn mode if needed
            if (!previewModeForInteraction.HasValue)
            {
                // Nested calls always run in non-preview mode, so they never take the interactive
                // path or create an undo backup.
                if (dontUpdateVisualsNow)
                {
                    previewModeForInteraction = false;
                }
                else if (System.Windows.Forms.Control.MouseButtons != System.Windows.Forms.MouseButtons.None || Mouse.Captured != null 
                    || (System.Windows.Forms.Control.MouseButtons & (System.Windows.Forms.MouseButtons.Left | System.Windows.Forms.MouseButtons.Right)) != 0 || ((Viewer)GetScene()).IsMouseViewIsActivated
                    || ((Viewer)GetScene()).ContextMenusDisabled || AsyncAwaitHelper.IsRunning)
                {
                    //during mouse usage
                    previewModeForInteraction = true;
                }//else undefined - dont know
            }

            // An undo step is recorded only for interactive (preview) changes or when it is
            // forced. It is never recorded for nested calls or during undo/redo, so one user
            // action leaves at most one undo entry.
            bool doBackupForUndoActionNow = (previewModeForInteraction.GetValueOrDefault(false) || forceBackupForUndoOfThisStep) && !dontUpdateVisualsNow && !_reactingOnUndoRedo;

            using (new DentalBaseDotNet.HourGlassHolder())
            {
                if (Config.ApplicationSettings.AbutmentDesignUseAsyncAwaitPerTooth && Config.ApplicationSettings.AbutmentDesignUseAsyncAwaitPerToothForSliders)
                {
                    //try async/await for full processing time
                    using (var backupSettings = new IProcessor.ProcessorAsyncSettings.ProcessorSettingsBackup(m_processor as IProcessor))
                    {
                        // With no backup requested, the using variable is null, which C# allows.
                        // Nothing is disposed in that case.
                        using (var mainBackupForUndo = doBackupForUndoActionNow ? new BackupUpcomingChangesSynchronizer(UndoRedoTopParts, true) : null)
                        {
                            ProcessorAsyncSettings.DisableAllOtherWhenReplacingWithHelperControl = true;
                            ProcessorAsyncSettings.ShowBusyControlWhileRunning = false;
                            ProcessorAsyncSettings.EnableDistanceToAntagonist = true;
                            ProcessorAsyncSettings.RenderCopiesForModifiedParts = false;
                            ProcessorAsyncSettings.EnableSollaDor = true;
                            ProcessorAsyncSettings.EnableJawMovement = true;

                            // A UserBreakException returns straight away, which also skips the
                            // final redraw.
                            try
                            {
                                var task_cst = new CancellationTokenSource();
                                // The token source is stored in a field so that it can be
                                // cancelled from elsewhere while the per-tooth work runs.
                                _ApplyPendingToothChangesGoingOnRightNowCancelToken = task_cst;
                                var task_go = AsyncAwaitHelper.callFuncAsync(() =>
                                {
                                    IProcessor.RunOnTeeth(m_processor.ApplicableTeeth, new ParameterizedThreadStart(delegate(object tooth)
                                    {
                                        ProcessParameterChangeAbutment_UpdateCurrentTooth(cp, (Tooth)tooth, newValue, doBackupForUndoActionNow, 0, dontUpdateVisualsNow, previewModeForInteraction == true);
                                    }), Config.ApplicationSettings.AbutmentDesignMultithreadingPerTooth ? -1 : 1);
                                }, task_cst);

                                _ApplyPendingToothChangesGoingOnRightNow = task_go;

                                await task_go;
                            }
                            catch (UserBreakException) { return; }
                        }
                    }
                }
                else if (!AbutmentV2Supported || (AbutmentV2PropertiesVM != null && AbutmentV2PropertiesVM.UpdateValuesFromAbutmentDesignSelection))
                {
                    //else process the old way

                    using (var mainBackupForUndo = doBackupForUndoActionNow ? new BackupUpcomingChangesSynchronizer(UndoRedoTopParts) : null)
                    {
                        IProcessor.RunOnTeeth(m_processor.ApplicableTeeth, new ParameterizedThreadStart(delegate(object tooth)
                                    {
                                        ProcessParameterChangeAbutment_UpdateCurrentTooth(cp, (Tooth)tooth, newValue, doBackupForUndoActionNow, 0, dontUpdateVisualsNow, previewModeForInteraction == true);
                                    }), Config.ApplicationSettings.AbutmentDesignMultithreadingPerTooth ? -1 : 1);
                    }
                }
            }

            //apply the new settings to UI
            if (m_processor == null || GetScene() == null)
                return;

            //repaint unless visual updates are suppressed
            if (!dontUpdateVisualsNow)
            {
                (GetScene() as Viewer).EnforceDrawNow();
            }
        }
    }
}
